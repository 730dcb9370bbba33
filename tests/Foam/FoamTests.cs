/*
 * Exercises the CsFoamDataUnit wrapper: typed setters and getters with array indexes, dotted
 * struct names, sub-units, element walking, copying and dump text, then file and buffer parsing, a
 * TCP exchange through CsFoamConnection, XML round trips through FoamConverter, and the error
 * records read with CsFec. Each test builds its own units. Getters take a default value and the
 * shared err field by ref, and several assertions depend on the default coming back when a member
 * is missing or has another stored type.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using foam_cswrapper;
using Xunit;

namespace Tests.Foam
{
	public class FoamTests
	{
		/// <summary>
		/// Passed by ref to every getter, so its value carries over from one call to the next
		/// within a test.
		/// </summary>
		int err;

		[Fact]
		public void DataUnit_SetGetArraysSubUnitsWalkDupDump()
		{
			var u = new CsFoamDataUnit(true);
			// A dotted name places the member inside a struct, so IsdnT1 and Ch both land in Box,
			// which the walk below reports once. The last argument of setUShort is the array
			// index.
			Assert.True(u.setBool("Box.IsdnT1", true) && u.setUShort("Box.Ch", 30, 1) && u.setDouble("D", 2.5) && u.setStringCrypt("Pw", "pw"));
			Assert.True(u.getBool("Box.IsdnT1", false, ref err) && err != 0);
			Assert.Equal(30, u.getUShort("Box.Ch", 0, ref err, 1));
			// The member holds the double 2.5, so asking for a long gives back the default 7
			// rather than a converted value.
			Assert.Equal(7, u.getLong("D", 7, ref err));	// stored type differs
			u.setStringArray("Arr", new[] { "a", "b", "c" });
			// Removing index 0 of the three strings shifts the others down, leaving a count of 2
			// and the values b, c.
			u.removeElement("Arr", 0);
			Assert.Equal(2, u.getMemberCount("Arr"));
			Assert.Equal(new[] { "b", "c" }, u.getStringArray("Arr", null, ref err));
			u.createSubUnit("Box.DChannel", 2);
			var dc = new CsFoamDataUnit();
			// dc is filled by ref and writes through into u: the next line reads S0 back through a
			// new wrapper around the same sub-unit.
			Assert.True(u.getSubUnit("Box.DChannel", 2, ref dc) && dc.setString("IlidType", "S0"));
			Assert.Equal("S0", new CsFoamDataUnit(u.getSubUnit("Box.DChannel", 2)).getString("IlidType", null, ref err));
			string name = null, names = "";
			IntPtr e = CsFoamDataUnit.NULLEnumHandle;
			// The enumeration handle e starts as NULLEnumHandle and carries the position between
			// calls. The loop stops at the terminator type, and each printed integer is the
			// FOAM_DATA_TYPE value of one top-level member, in insertion order.
			for (var t = u.getFirstElement(ref name, ref e); t != FOAM_DATA_TYPE.FoamTypeEmptyTerminatorSlash0; t = u.getNextElement(ref name, ref e))
				names += name + ":" + (int)t + " ";
			Assert.Equal("Box:14 D:11 Pw:17 Arr:12 ", names);
			var box = new CsFoamDataUnit();
			u.getSubUnit("Box", ref box);
			// Only index 2 of DChannel was created, so the first index found is 2 and not 0.
			Assert.Equal(2, box.getFirstIndex("DChannel", ref e));
			// The copy is independent: after Arr[0] in u becomes "changed", dup still reads b.
			var dup = new CsFoamDataUnit(u);
			u.setString("Arr", "changed", 0);
			Assert.Equal("b", dup.getString("Arr", null, ref err));
			Assert.Contains("USHORT Ch: 30 ;", dup.DumpBuf());
		}

		[Fact]
		public void DataUnit_WriteReadFileAndParseBuffer()
		{
			string f = Path.GetTempFileName();
			var u = new CsFoamDataUnit(true);
			// The embedded quotes and newline must survive writing and reading; the dump
			// comparison two lines below checks this.
			u.setString("Box.Name", "a \"q\"\n");
			u.setLong("N", 5, 3);
			u.setBin("B", new byte[] { 0, 255 });
			Assert.True(u.writeData(f));
			var r = new CsFoamDataUnit(true);
			Assert.True(r.readData(f));
			Assert.Equal(u.DumpBuf(), r.DumpBuf());
			Assert.Equal(5, r.getLong("N", 0, ref err, 3));
			File.Delete(f);
			// In the text format a bracketed number sets the index for the values after it, so "1
			// [3] 4" puts 4 at index 3, and the nested STRUCT is read with the dotted name s.t.
			var b = new CsFoamDataUnit(CsFoamDataUnit.createDataUnitFromBuffer("( LONG a: 1 [3] 4 ; STRUCT s: ( STRING t: \"x\" ; ) ; )"), true);
			Assert.Equal(4, b.getLong("a", 0, ref err, 3));
			Assert.Equal("x", b.getString("s.t", null, ref err));
		}

		[Fact]
		public void Connection_ExchangesUnitsOverTcp()
		{
			var server = new CsFoamConnection(false);
			var done = new ManualResetEvent(false);
			// Port 0 lets the system choose a port, which server.Port reports for the client. The
			// callback gets the accepted connection as its second argument, sends back the
			// received unit with reply added, and sets done.
			Assert.True(server.startListen("tcp/0/127.0.0.1", (s, o, a) =>
			{
				var c = (CsFoamConnection)o;
				var d = new CsFoamDataUnit();
				if (c.receiveData(d) && d.setString("reply", "pong"))
					c.sendData(ref d);
				done.Set();
				return 1;
			}));
			var client = new CsFoamConnection("tcp/" + server.Port + "/127.0.0.1");
			Assert.True(client.IsOk());
			var msg = new CsFoamDataUnit(true);
			msg.setString("ping", "hello");
			Assert.True(client.sendData(ref msg));
			// Sending leaves the client's own unit intact, so ping can still be read from it.
			Assert.Equal("hello", msg.getString("ping", null, ref err));
			var back = new CsFoamDataUnit(true);
			Assert.True(client.receiveDataTimeout(ref back, 5));
			Assert.Equal("pong", back.getString("reply", null, ref err));
			Assert.True(done.WaitOne(5000));
			// The server sends only one reply, so a second receive with the shorter timeout fails.
			Assert.False(client.receiveDataTimeout(ref back, 1));
			Assert.True(client.disconnectFromServer() && server.stopListen());
		}

		[Fact]
		public void Serializer_RoundTripsThroughXml()
		{
			var u = new CsFoamDataUnit(true);
			u.setLong("a", 4, 3);
			u.setString("s.t", "x");
			var conv = new FoamConverter();
			((FOAMSerializer)conv.ConvertTo(u, typeof(FOAMSerializer))).Write();
			var back = (CsFoamDataUnit)conv.ConvertTo(new FOAMSerializer().Read(), typeof(CsFoamDataUnit));
			Assert.Equal(u.DumpBuf(), back.DumpBuf());
			Assert.Equal(4, back.getLong("a", 0, ref err, 3));
		}

		[Fact]
		public void ErrorsAndInit()
		{
			Assert.True(CsFoamInit.SetEnv(null));
			// The udp scheme is refused, and the next line finds FecFoamInvConnType in the last
			// error record.
			Assert.False(new CsFoamConnection("udp/1/x").IsOk());
			string text = null;
			Assert.Equal(CsFec.FecErr.FecFoamInvConnType, CsFec.GetErrorString(ref text).code);
			Assert.False(string.IsNullOrEmpty(text));
			Assert.False(string.IsNullOrEmpty(CsFec.GetErrorString()));
			int code = 0;
			// UseSnfs fails with a nonzero code and leaves a record whose text is read a few lines
			// below.
			Assert.False(CsFoamInit.UseSnfs(out text, ref code));
			Assert.NotEqual(0, code);
			CsFec.GetErrorString(ref text);
			Assert.Equal("SNFS error 2", text);	// the errno of the open, carried in the record's details
		}

		[Fact]
		public void Faults_IndexesWideStringsMissingFile()
		{
			var src = new CsFoamDataUnit(true);
			src.setLong("X", 5, 2);
			src.setLong("X", 6, 4);
			var dst = new CsFoamDataUnit(true);
			// Copying by name moves the whole array. The isElementSet checks below show that index
			// 4 is set and index 3, a gap between the indexes 2 and 4 that were set, is not.
			Assert.True(dst.copyElementFrom(ref src, "X"));
			Assert.Equal(6, dst.getLong("X", 0, ref err, 4));
			Assert.True(dst.isElementSet("X[4]", -1));
			Assert.False(dst.isElementSet("X[3]", -1));
			// Non-ASCII text checks that wide strings, plain and encrypted, come back unchanged.
			Assert.True(dst.setStringW("W", "Grüße") && dst.setStringWCrypt("WC", "é"));
			Assert.Equal("Grüße", dst.getStringW("W", null, ref err));
			Assert.Equal("é", dst.getStringWCrypt("WC", null, ref err));
			Assert.Equal(new[] { "Grüße" }, dst.getStringWArray("W", null, ref err));
			Assert.Equal("d", dst.getStringW("none", "d", ref err));
			var missing = new CsFoamDataUnit(true);
			// A path that does not exist makes readData fail and leaves the unit with no data.
			Assert.False(missing.readData(Path.GetTempFileName() + ".none"));
			Assert.False(missing.isData());
		}

		[Fact]
		public void Faults_CryptArraysAndNulChar()
		{
			var u = new CsFoamDataUnit(true);
			Assert.True(u.setStringCrypt("P", "a", 0) && u.setStringCrypt("P", "b", 1) && u.setChar("C", '\0'));
			Assert.Equal(new[] { "a", "b" }, u.getStringCryptArray("P", null, ref err));
			// Encrypted members stored with the narrow setter also read correctly through the wide
			// crypt array getter.
			Assert.Equal(new[] { "a", "b" }, u.getStringWCryptArray("P", null, ref err));
			Assert.Equal('\0', u.getChar("C", 'x', ref err));
		}

		[Theory]
		[InlineData("en-US")]
		[InlineData("de-DE")]	// a decimal comma
		public void Faults_ConverterFromUnitAndXmlFile(string culture)
		{
			// Under de-DE the decimal separator is a comma, so this case checks that 1.5 and 2.5
			// pass through the XML file unchanged.
			CultureInfo.CurrentCulture = new CultureInfo(culture);
			var u = new CsFoamDataUnit(true);
			u.setDouble("d", 1.5, 1);
			u.setFloat("f", 2.5f);
			u.setString("s.t", "x");
			var conv = new FoamConverter();
			// Given a unit, ConvertFrom gives a serializer. Given a file path, as a few lines
			// below, it parses the XML back into a unit.
			var ser = (FOAMSerializer)conv.ConvertFrom(u);
			string f = Path.GetTempFileName();
			ser.Write(f);
			var parsed = (CsFoamDataUnit)conv.ConvertFrom(f);
			File.Delete(f);
			Assert.Equal(u.DumpBuf(), parsed.DumpBuf());
			Assert.Equal(1.5, parsed.getDouble("d", 0, ref err, 1));
		}
	}
}
