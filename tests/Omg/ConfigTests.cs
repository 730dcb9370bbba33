/*
 * Runs the gateway cmdlets in PowerShell through OmgCmdletTests.Run and compares the output lines
 * with the expected values. RunOnConfig wraps a script so that /data/config.cfg is saved before it
 * runs and written back in a finally block, and RunOnClock adds the clock files inside that.
 * Config files read back from the box are parsed with CsFoamDataUnit through Config and Sub, so
 * individual members can be checked. The certificate test also creates keys with the openssl tool
 * and runs a local TLS server for the box to connect to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using foam_cswrapper;
using TalvoBex;
using Xunit;

namespace Tests.Omg
{
	// The configuration, clock, certificate and inbound call cmdlets of OmgPowerShell against the
	// gateway stand-in. Each test puts back on the box what it changed.
	public class ConfigTests : IDisposable
	{
		/// <summary>
		/// Passed by ref to every getter on the parsed config units.
		/// </summary>
		private int err;
		/// <summary>
		/// Local temp files handed to the scripts as $a1 and $a2. Dispose deletes them after each
		/// test.
		/// </summary>
		private readonly string file1 = Path.GetTempFileName(), file2 = Path.GetTempFileName();

		public void Dispose()
		{
			File.Delete(file1);
			File.Delete(file2);
		}

		// Runs the script (OmgCmdletTests.Run: $id, $a1, $a2), then puts config.cfg back as it was
		// and removes what the cmdlets left beside it.
		private static List<string> RunOnConfig(string script, params object[] args)
		{
			// The saved copy is written back in the script's own finally block, so config.cfg is
			// restored even when a cmdlet throws. The restore steps pipe to Out-Null so that they
			// add no lines to the output being checked.
			return OmgCmdletTests.Run("$saved = (New-TemporaryFile).FullName; Read-OmFile $id /data/config.cfg $saved | Out-Null; try { " + script
				+ " } finally { Write-OmFile $id $saved /data/config.cfg | Out-Null; Remove-Item $saved; "
				+ "Invoke-OmCommand $id 'rm -f /data/config.cfg.bak /data/config.lua /data/config.lua.bak' | Out-Null }", args);
		}

		// RunOnConfig, and the box's clock offset and /etc/localtime put back too.
		private static List<string> RunOnClock(string script, params object[] args)
		{
			// Runs inside RunOnConfig, so the clock offset and /etc/localtime are restored first
			// and config.cfg after them. The offset is read into $off before the script runs.
			return RunOnConfig("$off = Invoke-OmCommand $id 'cp /etc/localtime /tmp/omgtest.tz; cat /etc/omg/clockoffset'; try { " + script
				+ " } finally { Invoke-OmCommand $id \"echo $off > /etc/omg/clockoffset; cp /tmp/omgtest.tz /etc/localtime; rm /tmp/omgtest.tz\" | Out-Null }", args);
		}

		private static CsFoamDataUnit Config(string file)
		{
			CsFoamDataUnit cfg = new CsFoamDataUnit(true);
			// Fails the test here if the file is missing or cannot be parsed, rather than at a
			// later getter.
			Assert.True(cfg.readData(file));
			return cfg;
		}

		private static CsFoamDataUnit Sub(CsFoamDataUnit unit, string name, int index)
		{
			CsFoamDataUnit sub = new CsFoamDataUnit();
			// The message names the sub-unit and its index, so a failure shows which part of the
			// configuration was missing.
			Assert.True(unit.getSubUnit(name, index, ref sub), name + "[" + index + "]");
			return sub;
		}

		private static void AssertNear(string expected, string actual)
		{
			// Accepts an actual time 0 to 5 seconds at or after the expected one. For example,
			// 12:15:03 against 12:15:00 gives 3 and passes, while 12:14:59 gives -1 and fails.
			Assert.InRange((DateTime.Parse(actual) - DateTime.Parse(expected)).TotalSeconds, 0, 5);
		}

		[Fact]
		public void BackupAndRestoreOmGateConfigurationCopyConfigCfgAndRebuildConfigLua()
		{
			// The steps are: back up, then compare with the saved copy. Edit NtpServer and restore
			// the edited file, read it back, compare, and check the value in config.lua. Finally
			// restore an empty file, catching its error as text, and check that config.lua still
			// has the restored value.
			List<string> lines = RunOnConfig("Backup-OmGateConfiguration $id $a1; (Get-Content -Raw $a1) -eq (Get-Content -Raw $saved); "
				+ "(Get-Content -Raw $a1) -replace 'NtpServer: \"[^\"]*\"', 'NtpServer: \"restored.example.test\"' | Set-Content -NoNewline $a2; "
				+ "Restore-OmGateConfiguration $id $a2; Read-OmFile $id /data/config.cfg $a1 | Out-Null; (Get-Content -Raw $a1) -eq (Get-Content -Raw $a2); "
				+ "Invoke-OmCommand $id 'grep NtpServer /data/config.lua'; Clear-Content $a1; try { Restore-OmGateConfiguration $id $a1 } catch { \"$_\" }; "
				+ "Invoke-OmCommand $id 'grep NtpServer /data/config.lua'", file1, file2);
			// CommonCmdlets.cs:92: a config.cfg that holds nothing leaves config.lua as it was.
			Assert.Equal(new[] { "successful", "True", "Successful, reboot needed to activate restored configuration!", "True",
				"\t\tstring_NtpServer = \"restored.example.test\",", "config.cfg read back from the gateway holds no configuration",
				"\t\tstring_NtpServer = \"restored.example.test\"," }, lines);
		}

		[Fact]
		public void SetOmGateBaseConfigurationWritesTheEepromAndThePriAndBriChannels()
		{
			// $b keeps the current mode, address, mask and gateway in that order. The same address
			// is written back, so only mode, mask and gateway need resetting with omgenvironment
			// in the finally block.
			List<string> lines = RunOnConfig("$b = Get-OmGateBaseConfiguration $id | % { $_ }; try { "
				+ "Set-OmGateBaseConfiguration $id -UseDhcp 0 -IpAddress $b[1].Value -IpMask 255.255.255.0 -IpGateway 127.0.0.3 -PriType T1 -NumberOfPri 2 -NumberOfBri 2 -Pri1Channels 23 -Pri2Channels 20; "
				+ "Get-OmGateBaseConfiguration $id | % { $_ } | select -First 4; Read-OmFile $id /data/config.cfg $a1 | Out-Null "
				+ "} finally { Invoke-OmCommand $id \"omgenvironment --set IP_DHCPMODE=$($b[0].Value) IP_MASK=$($b[2].Value) IP_GW=$($b[3].Value)\" | Out-Null }", file1);
			Assert.Equal(new[] { "OK", "DhcpMode=STATIC", "IpAddress=" + OmgCmdletTests.Address, "IpMask=255.255.255.0", "IpGateway=127.0.0.3" }, lines);
			CsFoamDataUnit cfg = Config(file1);
			Assert.True(cfg.getBool("Box.IsdnT1", false, ref err));
			CsFoamDataUnit pri1 = Sub(cfg, "Box.DChannel", 0);
			Assert.True(pri1.getBool("CfgValid", false, ref err));
			// OpenMobilityGateway.cs:207,217-219: each PRI takes its own channel count.
			string[] counts = { "BChannelNum", "UseChannels", "UseChannelsRX", "UseChannelsTX" };
			// Gives eight values, four from each PRI sub-unit. 9 is the default, so a missing
			// member would show up as 9 instead of 23 or 20.
			Assert.Equal(new ushort[] { 23, 23, 23, 23, 20, 20, 20, 20 }, new[] { 0, 1 }.SelectMany(n => counts.Select(c => Sub(cfg, "Box.DChannel", n).getUShort(c, 9, ref err))));
			// The map has 30 characters: 23 ones for the channels in use, then 7 zeros.
			Assert.Equal(new string('1', 23) + new string('0', 7), pri1.getString("BChannelMap", "", ref err));
			// The default here is true, so the false readings at indexes 4 and 5 come from stored
			// members and not from missing ones.
			Assert.Equal(new[] { true, true, true, false, false }, new[] { 1, 2, 3, 4, 5 }.Select(n => Sub(cfg, "Box.DChannel", n).getBool("CfgValid", true, ref err)));
			// Keeps cfg reachable until the last sub-unit taken from it has been read.
			GC.KeepAlive(cfg);
		}

		[Fact]
		public void SetOmGateBaseDialplanWritesTheRulesThatGetOmGateBaseDialplanReads()
		{
			List<string> lines = RunOnConfig("Set-OmGateBaseDialplan $id -ExtensionLength 4 -E164Prefix +4930123 -CountryCode 44 -MediationServer med.example.test -Analog1 +4930999; "
				+ "Get-OmGateBaseDialplan $id | % { $_ } | select -First 4; Read-OmFile $id /data/config.cfg $a1 | Out-Null", file1);
			Assert.Equal(new[] { "OK", "CountryCode=44", "SipBindPort=5066", "SipTlsBindPort=5067", "DChannel0.ExtLength=4" }, lines);
			CsFoamDataUnit cfg = Config(file1);
			// Index 2 is the first DChannel after the two PRI entries, and its first GateParams
			// holds the BRI call processing table.
			CsFoamDataUnit bri = Sub(Sub(cfg, "Box.DChannel", 2), "GateParams", 0);
			// The first group takes exactly four characters, matching -ExtensionLength 4, and the
			// replacement on the next line puts the E.164 prefix before that group.
			Assert.Equal("^(....),(.*),(.*),(.*)", bri.getString("CallProcTable.RegularExpression", "", ref err));
			Assert.Equal(@"+4930123\1", bri.getString("CallProcTable.replacedCalledPartyNumber", "", ref err));
			Assert.Equal("med.example.test", bri.getString("CallProcTable.sipDefaultGatewayIpAddress", "", ref err));
			// The analog number goes to DChannel 6. The + in its rule is escaped so that it
			// matches a literal plus sign.
			CsFoamDataUnit analog = Sub(cfg, "Box.DChannel", 6);
			Assert.True(analog.getBool("CfgValid", false, ref err));
			Assert.Equal(@"^(\+4930999),(.*),.*,(.*)", Sub(Sub(analog, "GateParams", 0), "CallProcTableOut", 2).getString("RegularExpression", "", ref err));
			GC.KeepAlive(cfg);
		}

		[Fact]
		public void SetOmVoipConfigurationChangesConfigCfgAndConfigLua()
		{
			List<string> lines = RunOnConfig("Get-OmVoipConfiguration $id; Set-OmVoipConfiguration $id -Vad on -PacketTime 40 -EchoCanceller off -EarlyMedia off -EarlyProgress on -Srtp required -Codecs u; "
				+ "Get-OmVoipConfiguration $id; Invoke-OmCommand $id 'grep -E \"VoipPacketTime|SipSupportSRTP\" /data/config.lua'");
			// The first seven lines are the box's values before the change and the next seven
			// mirror the Set arguments. The last two show that config.lua was rebuilt with the new
			// packet time and SRTP setting.
			Assert.Equal(new[] { "VAD=off", "PacketTime=20", "EchoCanceller=on", "EarlyMedia=on", "EarlyProgress=off", "SRTP=supported", "Codecs=au",
				"VAD=on", "PacketTime=40", "EchoCanceller=off", "EarlyMedia=off", "EarlyProgress=on", "SRTP=required", "Codecs=u",
				"\t\tushort_VoipPacketTime = 40,", "\t\tstring_SipSupportSRTP = \"required\"," }, lines);
		}

		// Without -Timezone the zone comes from the map for this machine's zone (or its offset).
		// CommonCmdlets.cs:159,161: the box's 24-hour clock in the noon hour.
		[Fact]
		public void SetOmDateTimeSetsClockZoneAndNtpServerThatGetOmDateTimeReadsBack()
		{
			// The first Set uses an explicit zone, and the box reports CDT in June. The second Set
			// gives no -Timezone, and the final command reads TimeZone from config.cfg with sed,
			// compares /etc/localtime with that zone file and prints the zone name.
			List<string> lines = RunOnClock("Set-OmDateTime $id -Date 06/01/25 -Time 12:15:00 -Timezone America/Chicago -NtpServer time.example.test | Out-Null; "
				+ "(Get-OmDateTime $id).ToString('s'); Invoke-OmCommand $id 'date +%Z; cmp /etc/localtime /usr/share/zoneinfo/America/Chicago && echo same'; "
				+ "Read-OmFile $id /data/config.cfg $a1 | Out-Null; Set-OmDateTime $id -DateTime ([DateTime]'2025-01-02T03:04:05') | Out-Null; (Get-OmDateTime $id).ToString('s'); "
				+ "Invoke-OmCommand $id 'z=$(sed -n \"s/.*TimeZone: \\\"\\(.*\\)\\\".*/\\1/p\" /data/config.cfg); cmp /etc/localtime /usr/share/zoneinfo/$z && echo $z'", file1);
			// Five lines in all: two readings of the date, the zone abbreviation, "same", and the
			// zone name chosen without -Timezone.
			Assert.Equal(5, lines.Count);
			AssertNear("2025-06-01T12:15:00", lines[0]);
			Assert.Equal(new[] { "CDT", "same" }, lines.Skip(1).Take(2));
			AssertNear("2025-01-02T03:04:05", lines[3]);
			CsFoamDataUnit cfg = Config(file1);
			Assert.Equal("time.example.test", cfg.getString("Box.NtpServer", "", ref err));
			Assert.Equal("America/Chicago", cfg.getString("Box.TimeZone", "", ref err));
			// The zone chosen without -Timezone must have the same base offset as this machine's
			// zone, or as its current offset.
			Assert.Contains(TimeZoneInfo.FindSystemTimeZoneById(lines[4]).BaseUtcOffset,
				new[] { TimeZoneInfo.Local.BaseUtcOffset, TimeZoneInfo.Local.GetUtcOffset(DateTime.Now) });
		}

		[Fact]
		public void CertificateRequestImportsAndRootCertificateTest()
		{
			string dir = Directory.CreateTempSubdirectory("omgcert").FullName;
			Process server = null;
			Func<string, string> f = name => Path.Combine(dir, name);
			// Standard error is redirected so that openssl's progress output does not appear in
			// the test output. Each call waits for openssl to exit before the next step.
			Action<string> openssl = args => { using (Process p = Process.Start(new ProcessStartInfo("openssl", args) { RedirectStandardError = true })) { p.WaitForExit(); } };
			try
			{
				openssl("req -x509 -newkey rsa:2048 -nodes -subj /CN=OmgTestCA -days 2 -keyout " + f("ca.key") + " -out " + f("ca.pem"));
				// A self-signed certificate that the test CA did not issue, used below both as a
				// certificate that does not match the request and as a root that cannot verify the
				// server.
				openssl("req -x509 -newkey rsa:2048 -nodes -subj /CN=Other -days 2 -keyout " + f("other.key") + " -out " + f("other.pem"));
				openssl("req -newkey rsa:2048 -nodes -subj /CN=127.0.0.1 -keyout " + f("srv.key") + " -out " + f("srv.csr"));
				openssl("x509 -req -set_serial 2 -days 2 -in " + f("srv.csr") + " -CA " + f("ca.pem") + " -CAkey " + f("ca.key") + " -out " + f("srv.pem"));
				// Binding to port 0 and stopping again finds a free port for s_server.
				TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
				free.Start();
				int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
				free.Stop();
				server = Process.Start(new ProcessStartInfo("openssl", "s_server -quiet -accept 127.0.0.1:" + port + " -cert " + f("srv.pem") + " -key " + f("srv.key"))
					{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });

				// Get-OmCertificateRequest gives the status first and the request text second. The
				// request text is saved to $a1 so that the local CA can sign it.
				List<string> lines = OmgCmdletTests.Run("Initialize-OmCertificateRequest $id box.example.test -CountryName DE; $r = Get-OmCertificateRequest $id; $r[0]; $r[1].Value | Set-Content $a1; "
					+ "Invoke-OmCommand $id 'openssl pkey -in /data/tmpkey.pem -noout -text | head -n 1'", f("req.pem"));
				// CertCmdlets.cs:181: a 2048-bit key.
				Assert.Equal(new[] { "OK=True", "Result=Certificate request created", "OK=True", "Private-Key: (2048 bit, 2 primes)" }, lines);
				openssl("x509 -req -set_serial 3 -days 2 -in " + f("req.pem") + " -CA " + f("ca.pem") + " -CAkey " + f("ca.key") + " -out " + f("box.pem"));
				// The cmdlets take files from $a1, the temp directory. The expected lines follow
				// the steps in order, from the rejected certificate and the accepted one through
				// the failed and successful root tests to the cleared request. The finally block
				// removes every file these steps can create under /data.
				lines = OmgCmdletTests.Run("try { Import-OmCertificate $id $a1/other.pem; Import-OmCertificate $id $a1/box.pem; Invoke-OmCommand $id 'cd /data; ls -1 cert.pem key.pem; test -e tmpkey.pem || echo moved'; "
					+ "Import-OmRootCertificate $id $a1/other.pem; Test-OmRootCertificate $id 127.0.0.1 " + port + "; Import-OmRootCertificate $id $a1/ca.pem; Test-OmRootCertificate $id 127.0.0.1 " + port + "; "
					+ "Clear-OmCertificateRequest $id; Get-OmCertificateRequest $id; Import-OmCertificate $id $a1/ca.key; Invoke-OmCommand $id 'ls -1 /data/cert.pem /data/key.pem' } finally { Invoke-OmCommand $id 'cd /data; rm -f cert.config req.pem tmpkey.pem tmpcert.pem tmpca.pem dummy.pem cert.pem key.pem ca.pem' }",
					dir);
				Assert.Equal(new[] { "OK=False", "Result=Certificate does not match the request's key", "OK=True", "Result=Certificate imported", "cert.pem", "key.pem", "moved",
					"OK=True", "Result=Root certificate imported", "OK=False", "Result=" + Environment.NewLine + "Connection failed",
					"OK=True", "Result=Root certificate imported", "OK=True", "Result=" + Environment.NewLine + "Successful",
					"Done", "OK=False", "Result=can't read certificate request file ",
					// CertCmdlets.cs:233: with no key, a file that is no certificate does not match and the imported pair stays.
					"OK=False", "Result=Certificate does not match the request's key", "/data/cert.pem", "/data/key.pem" }, lines);
			}
			finally
			{
				if (server != null)
				{
					server.Kill();
					server.Dispose();
				}
				// The temp directory is removed together with the keys and certificates in it,
				// whether the test passed or not.
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void InboundTestCallWaitsArrivesOnceAndStops()
		{
			// Polls every 500 ms, at most 20 times, until the result reads "successfull" as the
			// box spells it. Assignments print nothing, so only $r and the Get calls add lines.
			List<string> lines = OmgCmdletTests.Run("Test-OmInboundCall $id; Get-OmInboundCallResult $id; $r = ''; "
				+ "for ($i = 0; $i -lt 20 -and $r -ne 'successfull'; $i++) { Start-Sleep -Milliseconds 500; $r = Get-OmInboundCallResult $id }; $r; Get-OmInboundCallResult $id; "
				+ "Test-OmInboundCall $id; Stop-OmInboundCall $id; Start-Sleep 4; Get-OmInboundCallResult $id");
			Assert.Equal(new[] { "", "wait for call", "successfull", "inactive", "", "stopped", "inactive" }, lines);
		}

		// Cfg2Lua: UCHAR values, and a member type it does not handle leaves no stray ",".
		[Fact]
		public void ConfigLuaHoldsUcharValuesAndStaysValidPastAnUnhandledType()
		{
			// Restoring this file rebuilds config.lua from it. The Secret member has a type that
			// is not converted, so it turns into a commented nil entry, and Name as the last
			// member still gets no trailing comma.
			File.WriteAllText(file1, "( STRUCT Box: ( UCHAR Volume: 200 ; UCHAR Levels: 1 2 ; BINCRYPT Secret: <00ff> ; STRING Name: \"x\" ; ) ; )\n");
			List<string> lines = RunOnConfig("Restore-OmGateConfiguration $id $a1 | Out-Null; Invoke-OmCommand $id 'cat /data/config.lua'", file1);
			Assert.Equal(new[] { "config = {", "\tstruct_Box = {", "\t\tuchar_Volume = \"200\",", "\t\tuchar_Levels = {", "\t\t\t[1] = \"1\",", "\t\t\t[2] = \"2\"", "\t\t},",
				"\t\t-- unsupported type: 'FoamTypeBinCrypt'", "\t\tunsupported_Secret = nil,", "\t\tstring_Name = \"x\"", "\t}", "}", "" }, lines);
		}

		// Cfg2Lua.cs: under a culture with a decimal comma numbers keep their '.', chars and strings are
		// escaped, and short arrays hold numbers.
		[Fact]
		public void ConfigLuaWritesNumbersAndEscapesUnderAnyCulture()
		{
			File.WriteAllText(file1, "( STRUCT Box: ( DOUBLE Gain: 1.5 ; FLOAT Levels: 0.25 2.5 ; CHAR Marks: \"\\\"\" \"\\\\\" ; SHORT Offsets: -1 2 ; STRING Text: \"a\\nb\\r\" ; ) ; )\n");
			// The culture is changed in the same PowerShell session before Restore runs, so the
			// numbers in config.lua are written under de-DE.
			List<string> lines = RunOnConfig("[cultureinfo]::CurrentCulture = 'de-DE'; Restore-OmGateConfiguration $id $a1 | Out-Null; Invoke-OmCommand $id 'cat /data/config.lua'", file1);
			Assert.Equal(new[] { "config = {", "\tstruct_Box = {", "\t\tdouble_Gain = 1.5,", "\t\tfloat_Levels = {", "\t\t\t[1] = 0.25,", "\t\t\t[2] = 2.5", "\t\t},",
				"\t\tchar_Marks = {", "\t\t\t[1] = \"\\\"\",", "\t\t\t[2] = \"\\\\\"", "\t\t},", "\t\tshort_Offsets = {", "\t\t\t[1] = -1,", "\t\t\t[2] = 2", "\t\t},",
				"\t\tstring_Text = \"a\\nb\\r\"", "\t}", "}", "" }, lines);
		}

		// timezoneinfo.simple_time_zone_map (TalvoBex): the IANA zone of each Windows zone id, in the rows mended.
		[Fact]
		public void TheTimeZoneMapGivesTheWindowsZonesIanaZone()
		{
			string[] winids = { "Pacific", "Mountain", "Central", "Eastern", "Atlantic", "Alaskan", "E. South America", "Pacific SA" };
			// Each Windows id gets " Standard Time" appended, and the first entry of the map with
			// that id gives its IANA link. First throws if an id has no entry.
			Assert.Equal(new[] { "Los_Angeles", "Denver", "Chicago", "New_York", "Halifax", "Anchorage", "Sao_Paulo", "Santiago" }.Select(c => "America/" + c),
				winids.Select(w => timezoneinfo.simple_time_zone_map.First(z => z.winid == w + " Standard Time").link));
		}
	}
}
