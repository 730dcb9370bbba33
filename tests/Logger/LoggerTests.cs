/*
 * Tests the logging library's formatters and its file logger. Events built by NewEvent go through
 * the pattern and XML event formatters, values go through the flat and XML data formatters, and
 * LoggerException goes through the XML exception formatter. Further tests check escaping, patterns
 * that are replaced while events are being formatted, and date tokens in log file paths. xUnit
 * creates a new instance for each test and disposes it afterwards, so each test gets its own temp
 * directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LANRORIA.Logger.Logging;
using LANRORIA.Logger.Logging.DataFormatters;
using LANRORIA.Logger.Logging.EventFormatters;
using LANRORIA.Logger.Logging.Exceptions;
using LANRORIA.Logger.Logging.Loggers;
using LANRORIA.Logger.Logging.Xml;
using Xunit;

namespace Tests.Logging
{
	public class LoggerTests : IDisposable
	{
		/// <summary>
		/// The random suffix keeps the directories of separate test instances apart. Dispose
		/// deletes the directory together with everything in it.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "loggertests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
			}
		}

		private static Event NewEvent(string id, object data)
		{
			// The message holds <, > and & so that the XML tests can check escaping.
			return new Event(Level.Warning, id, "cat", "c1", "disk <full> & more", data, new Context());
		}

		// Jobs

		[Fact]
		public void PatternEventFormatter_FormatsEventByPattern()
		{
			// The message has 18 characters, and {message:12l} cuts it to 12, the last three of
			// which are "...". The int array is written as [1, 2].
			string s = new PatternEventFormatter("{levelname}|{id}|{category}|{message:12l}|{data}").Format(NewEvent("7", new[] { 1, 2 }));
			Assert.Equal("Warning|7|cat|disk <ful...|[1, 2]", s);
		}

		[Fact]
		public void XMLEventFormatter_FormatsEventAsXml()
		{
			XElement x = XElement.Parse(new XMLEventFormatter().Format(NewEvent("7", "d")));
			// The attribute holds the level in lowercase, while {levelname} in the pattern gives
			// Warning.
			Assert.Equal("warning", (string)x.Attribute("logLevel"));
			Assert.Equal("cat", (string)x.Attribute("category"));
			Assert.Equal(Environment.ProcessId.ToString(), (string)x.Element("context").Element("process").Attribute("pid"));
			Assert.Equal("disk <full> & more", (string)x.Element("text"));
			Assert.Equal("string", (string)x.Element("data").Attribute("objType"));
		}

		[Fact]
		public void DataFormatters_FormatFlatAndAsXml()
		{
			object data = new object[] { "a\"b", 3, null, new[] { true } };
			// Strings are quoted, with their own quotes escaped by a backslash. Null becomes NULL
			// and nested arrays become nested brackets.
			Assert.Equal("[\"a\\\"b\", 3, NULL, [true]]", new FlatDataFormatter().Format(data));
			// In XML each value carries its type in objType, the quote becomes &quot;, and a
			// nested array becomes a nested list value.
			Assert.Equal("<data objType=\"list\"><value objType=\"string\">a&quot;b</value><value objType=\"integer\">3</value>"
				+ "<value objType=\"null\">null</value><value objType=\"list\"><value objType=\"boolean\">true</value></value></data>",
				new XMLDataFormatter(new XMLFormatOptions { IsIndentationEnabled = false }).Format(data));
		}

		[Fact]
		public void XMLExceptionFormatter_FormatsLoggerExceptionAsXml()
		{
			FileLogger log = Logger.CreateFileLogger(Path.Combine(dir, "x.log"), "{message}");
			// objType on the root comes from the wrapped exception's type, and the event and
			// logger each get their own child element.
			XElement x = XElement.Parse(new XMLExceptionFormatter().Format(new LoggerException(new InvalidOperationException("bad <thing>"), log, NewEvent("7", null))));
			Assert.Equal("System.InvalidOperationException", (string)x.Attribute("objType"));
			Assert.Equal("warning", (string)x.Element("event").Attribute("logLevel"));
			// was <logger" objType="..."/>
			Assert.Equal(typeof(FileLogger).FullName, (string)x.Element("logger").Attribute("objType"));
			Assert.Equal("bad <thing>", (string)x.Element("text"));
		}

		// Faults

		[Fact]
		public void Xml_AttributeValuesAreEscaped()
		{
			// The id holds a quote and a < and must come back unchanged after parsing, so the
			// formatter has to escape attribute values.
			XElement e = XElement.Parse(new XMLEventFormatter().Format(NewEvent("a\"<b", null)));
			Assert.Equal("a\"<b", (string)e.Attribute("id"));

			Exception inner = new InvalidOperationException("x") { Source = "s\"1" };
			// The event may be null, and the exception's Source is checked for escaping in the
			// same way as the id.
			XElement x = XElement.Parse(new XMLExceptionFormatter().Format(new LoggerException(inner, Logger.CreateFileLogger("x.log", "{message}"), null)));
			Assert.Equal("s\"1", (string)x.Attribute("source"));
		}

		[Fact]
		public void PatternEventFormatter_WritesSuffixOnce()
		{
			PatternEventFormatter f = new PatternEventFormatter("{message}");
			f.Suffix = ";";
			// The suffix ";" is added exactly once, after the formatted message.
			Assert.Equal("hi;", f.Format(new Event(Level.Info, null, null, null, "hi", null, null)));
		}

		[Fact]
		public void PatternEventFormatter_KeepsBracesWithColonBeforeParenthesisAsText()
		{
			PatternEventFormatter f = new PatternEventFormatter("{message:x(y):5l}{message}");
			// A token with parentheses after its colon is left as literal text, while the plain
			// {message} after it is still replaced.
			Assert.Equal("{message:x(y):5l}hi", f.Format(new Event(Level.Info, null, null, null, "hi", null, null)));
		}

		[Fact]
		public void DataFormatters_FormatTwoDimensionalArray()
		{
			int[,] data = { { 1, 2 }, { 3, 4 } };
			// The two-dimensional array is flattened row by row into one list. Placed inside an
			// object array, it gains one more level of brackets.
			Assert.Equal("[1, 2, 3, 4]", new FlatDataFormatter().Format(data));
			Assert.Equal("[[1, 2, 3, 4]]", new FlatDataFormatter().Format(new object[] { data }));
			Assert.Equal(4, XElement.Parse(new XMLDataFormatter().Format(data)).Elements("value").Count());
		}

		[Fact]
		public void PatternEventFormatter_FormatsWholePatternWhilePatternIsSet()
		{
			PatternEventFormatter f = new PatternEventFormatter("{message}");
			Event e = new Event(Level.Info, null, null, null, "m", null, null);
			string longPattern = string.Concat(Enumerable.Repeat("{message}", 200));
			bool done = false;
			// The setter thread switches Pattern back and forth between 200 repeats of {message}
			// and a single one. Each Format call must use one whole pattern and give either "m" or
			// 200 m's, never a mix of the two.
			Thread setter = new Thread(() => { while (!Volatile.Read(ref done)) { f.Pattern = longPattern; f.Pattern = "{message}"; } });
			setter.Start();
			try
			{
				// Formats repeatedly for one second while the setter thread runs.
				for (DateTime end = DateTime.Now.AddSeconds(1); DateTime.Now < end; )
				{
					string s = f.Format(e);
					Assert.True(s == "m" || s == new string('m', 200), s);
				}
			}
			finally
			{
				// The finally block stops and joins the setter even when an assertion fails, so
				// the thread does not outlive the test.
				Volatile.Write(ref done, true);
				setter.Join();
			}
		}

		[Fact]
		public void FileLogger_MakesTokenDirectoryAndWeekdayAgreesWithLine()
		{
			// dir/{year}/...: the token lies in the directory part even though the text after it starts with '/'
			FileLogger log = Logger.CreateFileLogger(Path.Combine(dir, "{year}", "{weekday}.log"), "{weekday}");
			log.Open();
			log.Log(Level.Info, "x");
			log.Close();

			// ActualFilePath holds the expanded path. The file's content, from the {weekday} line
			// pattern, must equal its name, so the path and the line both expanded the token to
			// the same value.
			string day = Path.GetFileNameWithoutExtension(log.ActualFilePath);
			Assert.Equal(day, File.ReadAllText(log.ActualFilePath));
			// DayOfWeek counts from Sunday = 0. (0 + 6) % 7 + 1 gives 7 for Sunday and (1 + 6) % 7
			// + 1 gives 1 for Monday, so the token numbers Monday to Sunday as 1 to 7.
			Assert.Equal((((int)DateTime.Now.DayOfWeek + 6) % 7 + 1).ToString(), day);
		}
	}
}
