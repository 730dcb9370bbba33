using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Omg
{
	// The gateway cmdlets of OmgPowerShell run in PowerShell hosted in this process (the helper of the BelraVel
	// tests), against the gateway stand-in stubs/device, which must be running. Its address, serial
	// number and user come from the stand-in's own settings (OMG_DEVICE_*), with its defaults.
	public class OmgCmdletTests
	{
		internal static readonly string Address = Setting("OMG_DEVICE_ADDRESS", "127.0.0.2");
		internal static readonly string Serial = Setting("OMG_DEVICE_SERIAL", "40123");

		internal static string Setting(string name, string fallback)
		{
			return Environment.GetEnvironmentVariable(name) ?? fallback;
		}

		// Runs the script with $id (the serial number), $a1, $a2 and the session variables pointing the
		// cmdlets at the stand-in.
		internal static List<string> Run(string script, params object[] args)
		{
			string session = string.Format("$OmgBroadcastAddress = '{0}'; $OmgUserName = '{1}'; $OmgUserPassword = '{2}'; $OmgTimeout = [uint32]3000; ",
				Address, Setting("OMG_DEVICE_USER", "admin"), Setting("OMG_DEVICE_PASSWORD", "admin"));
			// The cmdlets write arrays as one object: they are unrolled into lines (null gives "").
			return Tests.BelraVel.BelraVelTests.Run("param($id, $a1, $a2) & { " + session + script + " } | % { $_ } | % { \"$_\" }", new object[] { Serial }.Concat(args).ToArray());
		}

		[Fact]
		public void GetOmIpAddressFindsTheBoxBySerialAndByAddress()
		{
			Assert.Equal(new[] { Address, Address }, Run("Get-OmIpAddress $id; Get-OmIpAddress $a1", Address));
		}

		// OmgCmdlet.cs:200, OmgGetCmdlet.cs:163: the cmdlet stops at once, with no output.
		[Fact]
		public void AnIdentityThatNoBoxAnswersGivesNoConnection()
		{
			Assert.Equal(Enumerable.Repeat("ERROR: no connection to gateway", 3),
				Run("Invoke-OmCommand 99999 hostname -Timeout 1000; Clear-OmCertificateRequest 99999 -Timeout 1000; Get-OmSystemInfo 99999 -Timeout 1000"));
		}

		[Fact]
		public void InvokeOmCommandGivesTheOutputLinesWithoutEchoAndPrompt()
		{
			Assert.Equal(new[] { Setting("OMG_DEVICE_HOSTNAME", "omgate"), "# x", "", "3" },
				Run("Invoke-OmCommand $a1 'hostname; echo \"# x\"; echo; echo $((1+2))'", Address));
		}

		[Fact]
		public void EepromCmdletsReadWriteAndRemoveParameters()
		{
			List<string> lines = Run("(Get-OmEepromInfos $id) -match '^SERIAL_NUMBER='; Set-OmEepromParameter $id OMGTEST 'a b'; "
				+ "Get-OmEepromParameter $id OMGTEST; Remove-OmEepromParameter $id OMGTEST; Get-OmEepromParameter $id OMGTEST");
			Assert.Equal(new[] { "SERIAL_NUMBER=" + Serial, "OMGTEST=a b", "a b", "OMGTEST removed", "" }, lines);
		}

		[Fact]
		public void HardwareLicenceFreeDateAndEnvironmentComeFromTheBox()
		{
			List<string> lines = Run("(Get-OmRealHardwareInfo $id) -match 'serial number'; Get-OmIsLicenseFree $id; "
				+ "Set-OmEepromParameter $id LICENSE_FREE 1 | Out-Null; Get-OmIsLicenseFree $id; Remove-OmEepromParameter $id LICENSE_FREE | Out-Null; "
				+ "(Get-OmEnvironmentVariable $id SIP_UDP_PORT).ToString(); Invoke-OmCommand $id 'echo SIP_UDP_PORT=$SIP_UDP_PORT'; "
				+ "(Get-OmDateTime $id).ToString('s'); Invoke-OmCommand $id \"date +'%Y-%m-%dT%H:%M:%S'\"; "
				+ "Invoke-OmCommand $id 'touch /etc/omg/dateplain'; try { (Get-OmDateTime $id).ToString('s') } finally { Invoke-OmCommand $id 'rm /etc/omg/dateplain' }");
			Assert.Equal(new[] { "serial number: " + Serial, "False", "True" }, lines.Take(3));
			Assert.Equal(lines[4], lines[3]);
			Assert.InRange((DateTime.Parse(lines[6]) - DateTime.Parse(lines[5])).TotalSeconds, 0, 5);
			// CommonCmdlets.cs:152: a box whose date takes no format gives its plain date.
			Assert.InRange((DateTime.Parse(lines[7]) - DateTime.Parse(lines[6])).TotalSeconds, 0, 5);
		}

		// Cmdlets.cs:88: every info cmdlet gives its objects, and the Lua filter reaches the box.
		[Fact]
		public void InfoCmdletsGiveObjectsAndFilteredRawOutput()
		{
			List<string> lines = Run("$s = Get-OmSystemInfo $a1; $s.Hardware.Vendor; ($s.Network | ? Name -eq eth0).Inet[0].Address; "
				+ "(Get-OmProductInfo $a1).LicenseName; (Get-OmFileSystemInfo $a1 -MountFilter '^/data$').MountPoint; "
				+ "(Get-OmNetworkInfo $a1 | % { $_ } | ? Name -eq eth0).Inet[0].Address; Get-OmVersion $a1 | % { $_ } | ? Name -eq UserFS | % Value; "
				+ "Invoke-OmCommand $a1 'cat /usr/version'; Get-OmVersion $a1 -RawOutput $true -RawFormat txt -LuaFilter 'userfs%.version'", Address);
			Assert.Equal(new[] { "BrareMex", Address, "unlicensed", "/data", Address, lines[6], lines[6], "omgversion.zenrilia-userfs.version=" + lines[6] }, lines);
		}

		[Fact]
		public void FileCmdletsWriteReadAndRemoveAFile()
		{
			string local = Path.GetTempFileName(), back = local + ".back";
			try
			{
				File.WriteAllText(local, "line 1\nline 2\n");
				List<string> lines = Run("Write-OmFile $id $a1 /tmp/omgtest.txt; Invoke-OmCommand $id 'cat /tmp/omgtest.txt'; Read-OmFile $id /tmp/omgtest.txt $a2; "
					+ "Remove-OmFile $id /tmp/omgtest.txt; Remove-OmFile $id /tmp/omgtest.txt", local, back);
				Assert.Equal(new[] { "Success", "line 1", "line 2", "Success", "Success", "Failed" }, lines);
				Assert.Equal("line 1\nline 2\n", File.ReadAllText(back));
			}
			finally
			{
				File.Delete(local);
				File.Delete(back);
			}
		}

		// GetOmLicenseSerialCode.cs:49,53: an unlicensed box gives no serial code and no exception.
		[Fact]
		public void LicenceCmdletsAnswerUnlicensedUntilALicenceFileIsThere()
		{
			string script = "Get-OmLicenseDateLimit $id | % ToString 'yyyyMMdd'; Get-OmLicenseEnabled $id; Get-OmLicenseMaxLines $id; Get-OmLicenseMaxUsers $id; "
				+ "Get-OmLicenseSerialCode $id; Get-OmLicenseSerialNumber $id; Get-OmLicenseTag $id LicenseName; ";
			string lic = Path.GetTempFileName();
			try
			{
				File.WriteAllText(lic, "ProductCode=17\nSerialNumber=" + Serial + "\nSerialCode=BMG-X\nLicenseName=Standard\nDateLimit=20301231\n[0]\nEnable=1\nMaxLines=60\nMaxUsers=100\n");
				List<string> lines = Run(script + "Write-OmFile $id $a1 /data/omgtest.lic; " + script + "Remove-OmFile $id /data/omgtest.lic", lic);
				Assert.Equal(new[] { "00010101", "False", "0", "0", "", "0", "", "Success", "20301231", "True", "60", "100", "BMG-X", Serial, "Standard", "Success" }, lines);
			}
			finally
			{
				File.Delete(lic);
			}
		}

		// Cmdlets.cs:416-433: a one-line OpenSSH key goes in as "type key", with its own type.
		// Cmdlets.cs:450: an authorized_keys that is there but cannot be read is not replaced.
		[Fact]
		public void ImportOmSshKeyLetsTheKeyLogIn()
		{
			string key = Path.Combine(Path.GetTempPath(), "omgkey" + Guid.NewGuid().ToString("N"));
			try
			{
				Process.Start("ssh-keygen", new[] { "-q", "-t", "ed25519", "-N", "", "-C", "test@omg", "-f", key }).WaitForExit();
				string[] pub = File.ReadAllText(key + ".pub").Split(' ');
				string import = "Import-OmSshKey $id $a1 -UserName $OmgUserName -UserPassword $OmgUserPassword; ";
				List<string> lines = Run(import + "Invoke-OmCommand $id 'tail -n 1 .ssh/authorized_keys; chmod 200 .ssh/authorized_keys'; "
					+ import + "Invoke-OmCommand $id 'chmod 600 .ssh/authorized_keys; tail -n 1 .ssh/authorized_keys'; "
					+ "$OmgUserPassword = $null; Invoke-OmCommand $id 'echo logged in' -UserKeyFile $a2", key + ".pub", key);
				string entry = "ssh-ed25519 " + pub[1] + " OmgPowerShellCmdlets";
				Assert.Equal(new[] { "Success", entry, "Failed", entry, "logged in" }, lines);
			}
			finally
			{
				File.Delete(key);
				File.Delete(key + ".pub");
			}
		}
	}
}
