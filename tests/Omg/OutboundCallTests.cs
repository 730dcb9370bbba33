using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Omg
{
	// Test-OmOutboundCall in PowerShell hosted in this process, against the gateway stand-in
	// stubs/device and its SIP side sipd.py, which must be running (numbers in its
	// /etc/omg/sipnumbers: 100 free, 200 busy), through OmgCmdletTests.Run.
	public class OutboundCallTests
	{
		private static List<string> Call(string number)
		{
			return OmgCmdletTests.Run("Test-OmOutboundCall $id $a1 -LocalIp 127.0.0.1", number);
		}

		private static void Signal(string signal, string pid)
		{
			Process.Start("kill", new[] { signal, pid }).WaitForExit();
		}

		[Fact]
		public void TestOmOutboundCallGivesTheOutcomeOfTheCall()
		{
			Assert.Equal(new[] { "Testcall succeeded" }, Call("100"));
			Assert.Equal(new[] { "Response 486 received." }, Call("200"));
			// The SIP side held (SIGSTOP): nothing answers.
			string pid = File.ReadAllText(Path.Combine(OmgCmdletTests.Setting("OMG_DEVICE_DIR", "/var/lib/omgdevice"), "sip.pid")).Trim();
			Signal("-STOP", pid);
			try
			{
				Assert.Equal(new[] { "No Connection" }, Call("100"));
			}
			finally
			{
				Signal("-CONT", pid);
			}
		}
	}
}
