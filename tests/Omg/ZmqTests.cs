using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Omg
{
	// The OmgPowerShell cmdlets over ZeroMQ, discovery of all boxes, interface states, ZeroMQ keys and restart,
	// through OmgCmdletTests.Run. Each test leaves the box as it found it. The registry stand-in
	// writes a file of this class's own (BRAREMEX_REGISTRY), empty at the start.
	public class ZmqTests : IDisposable
	{
		// Two interfaces: 1.a (PRI, enabled) and 2.a (BRI, disabled).
		private const string Config = "(\n STRUCT Box: (\n  STRUCT DChannel: (\n"
			+ "   STRING IlidSlot: \"1\" ; STRING IlidIndex: \"a\" ; STRING IlidType: \"S2M\" ; BOOL CfgValid: 1 ;\n  ) (\n"
			+ "   STRING IlidSlot: \"2\" ; STRING IlidIndex: \"a\" ; STRING IlidType: \"S0\" ; BOOL CfgValid: 0 ;\n  ) ;\n ) ;\n)\n";

		private readonly string registry = Path.Combine(Path.GetTempPath(), "omgregistry" + Guid.NewGuid().ToString("N"));
		private readonly string saved = Environment.GetEnvironmentVariable("BRAREMEX_REGISTRY");

		public ZmqTests()
		{
			Environment.SetEnvironmentVariable("BRAREMEX_REGISTRY", registry);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("BRAREMEX_REGISTRY", saved);
			File.Delete(registry);
		}

		// OmgCmdletTests.Run, with keys after the box's ZeroMQ keys as read over SSH.
		private static List<string> Run(bool keys, string script, params object[] args)
		{
			return OmgCmdletTests.Run((keys ? "$OmgZmqOmgPublicKey, $OmgZmqUserPublicKey, $OmgZmqUserPrivateKey = Invoke-OmCommand $id "
				+ "'for f in serverPublic clientPublic clientPrivate; do cat /data/curvekeys/$f; echo; done' -PreferSSH | % { $_ }; " : "") + script, args);
		}

		// Runs the script while the box's /data/config.cfg is Config, with its ISDN state files
		// made from it; then puts the box's own config.cfg and state back.
		private static List<string> WithConfig(bool keys, string script, params object[] args)
		{
			string local = Path.GetTempFileName(), own = local + ".own";
			try
			{
				File.WriteAllText(local, Config);
				Assert.Equal(new[] { "Success", "Success" }, Run(false, "Read-OmFile $id /data/config.cfg $a2; Write-OmFile $id $a1 /data/config.cfg; "
					+ "Invoke-OmCommand $id /usr/sbin/omgisdn", local, own));
				return Run(keys, script, args);
			}
			finally
			{
				Run(false, "Write-OmFile $id $a1 /data/config.cfg; Invoke-OmCommand $id /usr/sbin/omgisdn", own);
				File.Delete(local);
				File.Delete(own);
			}
		}

		[Fact]
		public void GetOmAllBoxesListsTheBoxesThatAnswerAndNothingWithoutBoxes()
		{
			List<string> lines = Run(false, "$OmgBroadcastAddress = '127.255.255.255'; Get-OmAllBoxes | % { $_ } | % { \"$($_.Name)=$($_.Value)\" }; "
				+ "Get-OmAllBoxes -FullInfo | % { $_ } | ? IPAddress -eq $a1 | % { $_.IPAddress, $_.Name, $_.Version, $_.Channels, \"[$($_.SerialCode)]\" }; "
				+ "$OmgBroadcastAddress = '127.77.77.77'; $t = [DateTime]::Now; \"none: $(@(Get-OmAllBoxes | % { $_ }).Count) $(([DateTime]::Now - $t).TotalSeconds -lt 7)\"; "
				+ "Invoke-OmCommand $a1 'hostname; cat /usr/version' -PreferSSH", OmgCmdletTests.Address);
			Assert.Contains(OmgCmdletTests.Serial + "=" + OmgCmdletTests.Address, lines);
			int n = lines.IndexOf(OmgCmdletTests.Address);
			Assert.Equal(new[] { OmgCmdletTests.Address, lines[^2], lines[^1], "CHANNELS=2", "[]", "none: 0 True" }, lines.Skip(n).Take(6));
		}

		// InterfaceState.cs: over ZeroMQ every B channel was "stopped" (the listing was searched for
		// the channel's name instead of its state file's), and only the last channel's call was counted.
		[Fact]
		public void InterfaceCmdletsGiveTheSameStatesOverZeroMqAndSsh()
		{
			string calls = "% { $_ } | % { \"$($_.Interface) $($_.State) $($_.CallCount) \" + (($_.ChannelStates | % State | ? { $_ -ne 'stopped' }) -join ',') }";
			string script = "Write-OmFile $id $a1 /tmp/BChannelState-1.a-B2-S2M-2 | Out-Null; ";
			foreach (string ssh in new[] { "", " -PreferSSH" })
			{
				script += "Get-OmInterfaceState $id" + ssh + " | % { $_ } | % { \"$($_.Interface) $($_.State) $($_.Channels.Count)\" }; "
					+ "Get-OmInterfaceCallState $id" + ssh + " | " + calls + "; "
					+ "Get-OmInterfaceChannels $id" + ssh + " | % { $_ } | % { \"$($_.Interface) $($_.Channels[0]) $($_.Channels[-1])\" }; ";
			}
			string state = Path.GetTempFileName();
			try
			{
				File.WriteAllText(state, "channel=\"1.a/B2/S2M/2\" --error=\"connected\"");
				List<string> lines = WithConfig(true, script, state);
				string[] expected = { "1.a-PRI L1UPL2UP 30", "2.a-BRI disabled 2", "1.a-PRI L1UPL2UP 1 connected", "2.a-BRI disabled 0 ",
					"1.a-PRI 1.a/B1/S2M/1 1.a/B30/S2M/30", "2.a-BRI 2.a/B1/S0/1 2.a/B2/S0/2" };
				Assert.Equal(expected.Concat(expected), lines);
			}
			finally
			{
				File.Delete(state);
			}
		}

		[Fact]
		public void QueryCmdletsGoOverZeroMqWithKeys()
		{
			// With the keys a wrong SSH password does not matter; without them it does.
			string script = "Get-OmVersion $id | % { $_ } | ? Name -eq UserFS | % Value; Get-OmLicenseEnabled $id; Get-OmEnvironmentVariable $id SIP_UDP_PORT; "
				+ "Invoke-OmCommand $id 'hostname; echo; echo x'";
			List<string> ssh = Run(false, script);
			List<string> zmq = Run(true, "$OmgUserPassword = 'wrong'; " + script);
			Assert.Equal(new[] { "2.4.1", "False", "SIP_UDP_PORT=5066", OmgCmdletTests.Setting("OMG_DEVICE_HOSTNAME", "omgate"), "", "x" }, ssh);
			Assert.Equal(ssh, zmq);
			Assert.Contains(Run(true, "$OmgUserPassword = 'wrong'; Get-OmVersion $id -PreferSSH"), l => l.Contains("SshAuthenticationException"));
			// No box answers: no connection, a terminating error said at once.
			Assert.Equal(new[] { "True", "ERROR: no connection to gateway" },
				Run(true, "$t = [DateTime]::Now; Get-OmVersion 99999 -Timeout 1000; ([DateTime]::Now - $t).TotalSeconds -lt 10").Select(l => l.Split('\n')[0]));
		}

		[Fact]
		public void ExportOmZmqKeysMakesNewKeysAndSavesThemForOtherPrograms()
		{
			List<string> old = Run(false, "Invoke-OmCommand $id 'for f in serverPublic serverPrivate clientPublic clientPrivate; do cat /data/curvekeys/$f; echo; done'");
			try
			{
				// The saved keys are stale once the second call makes new ones; the cmdlets do not take them.
				List<string> lines = Run(false, "Export-OmZmqKeys $id -Save | % { $_ } | % Value; Export-OmZmqKeys $id | % { $_ } | % Value; "
					+ "Invoke-OmCommand $id 'for f in serverPublic clientPublic clientPrivate; do cat /data/curvekeys/$f; echo; done'; "
					+ "Invoke-OmCommand $id hostname");
				Assert.Equal(10, lines.Count);
				Assert.NotEqual(lines.Take(3), lines.Skip(3).Take(3));
				Assert.Equal(lines.Skip(3).Take(3), lines.Skip(6).Take(3));
				Assert.DoesNotContain(old[0], lines);
				Assert.Equal(new[] { "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Priroza\\SBA]", "zmqpublickey=" + lines[0], "zmquserpublickey=" + lines[1], "zmquserprivatekey=" + lines[2] },
					File.ReadAllLines(registry));
				Assert.Equal(OmgCmdletTests.Setting("OMG_DEVICE_HOSTNAME", "omgate"), lines[9]);
			}
			finally
			{
				// the box's own keys back (omgzmq.py binds with them again)
				Run(false, "Invoke-OmCommand $id 'mkdir /data/curvekeys.new && cd /data/curvekeys.new && printf %s ''" + old[0] + "'' > serverPublic && printf %s ''"
					+ old[1] + "'' > serverPrivate && printf %s ''" + old[2] + "'' > clientPublic && printf %s ''" + old[3]
					+ "'' > clientPrivate && cd / && rm -rf /data/curvekeys && mv /data/curvekeys.new /data/curvekeys' -PreferSSH");
			}
		}

		// After each restart the test waits until the box answers again with an empty /tmp.
		[Fact]
		public void RestartOmGateQuickRebootAndPowerOffBringTheBoxBack()
		{
			string back = "; $n = 0; do { Start-Sleep -Milliseconds 300; try { $r = Invoke-OmCommand $id 'test -e /tmp/omgtest-up || echo back' -ErrorAction Stop } catch { $r = $null } } until ($r -eq 'back' -or ++$n -gt 100); $r; ";
			List<string> lines = Run(false, "Restart-OmGate $id -Quick; Invoke-OmCommand $id 'touch /tmp/omgtest-up'; Restart-OmGate $id" + back
				+ "Invoke-OmCommand $id 'touch /tmp/omgtest-up'; Restart-OmGate $id -PowerOff" + back);
			Assert.Equal(6, lines.Count);
			Assert.Matches(@"^Stopping gateway services:\s+INFO$", lines[0]);
			Assert.Matches(@"^Starting gateway services:\s+OK$", lines[1]);
			Assert.Equal(new[] { "The system is going down for reboot NOW!", "back", "The system is going down for system halt NOW!", "back" }, lines.Skip(2));
		}

		// GetOmInterface*.cs: over SSH each pipeline record's output repeated the earlier records'.
		[Theory]
		[InlineData("Get-OmInterfaceState")]
		[InlineData("Get-OmInterfaceCallState")]
		[InlineData("Get-OmInterfaceChannels")]
		public void EachPipelineRecordGivesOnlyItsOwnInterfaces(string cmdlet)
		{
			List<string> lines = WithConfig(false, "1, 2 | % { [pscustomobject]@{ Timeout = 3000 } } | " + cmdlet + " $id -PreferSSH | % { @($_).Count }");
			Assert.Equal(new[] { "2", "2" }, lines);
		}

		// RestartOmGate.cs: -Wait closed the shared connection and kept the new one to itself.
		[Fact]
		public void RestartOmGateWaitLeavesTheNewConnectionToLaterCmdlets()
		{
			List<string> lines = Run(false, "Get-OmIpAddress $id | Out-Null; $old = [ZendaBex.Omg]::g_omg; Restart-OmGate $id -Wait; "
				+ "[object]::ReferenceEquals($old, [ZendaBex.Omg]::g_omg); [ZendaBex.Omg]::g_omg.OmgFound; Invoke-OmCommand $id hostname");
			Assert.Equal(new[] { "reconnected to OMG", "False", "True", OmgCmdletTests.Setting("OMG_DEVICE_HOSTNAME", "omgate") }, lines);
		}
	}
}
