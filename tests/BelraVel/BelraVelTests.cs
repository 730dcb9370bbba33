using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using Xunit;

namespace Tests.BelraVel
{
	// The cmdlets run in PowerShell hosted in this process, with the module BrareMex imported from
	// the test output, as users import it.
	public class BelraVelTests
	{
		// Setting of the Service Control Manager stand-in: the installed services.
		private const string Services = "BRAREMEX_SERVICES";

		// Output of the script as strings, then its errors, then its verbose messages.
		internal static List<string> Run(string script, params object[] args)
		{
			InitialSessionState iss = InitialSessionState.CreateDefault2();
			iss.ImportPSModule(new[] { Path.Combine(AppContext.BaseDirectory, "BrareMex.psd1") });
			using (PowerShell ps = PowerShell.Create(iss))
			{
				ps.AddScript(script);
				foreach (object arg in args)
				{
					ps.AddArgument(arg);
				}
				// Invoke runs the script to its end before the streams are read, so verbose lines
				// always come after the output even when they were written before it.
				List<string> lines = ps.Invoke().Select(o => o.ToString()).ToList();
				lines.AddRange(ps.Streams.Error.Select(e => "ERROR: " + e.Exception.Message));
				lines.AddRange(ps.Streams.Verbose.Select(v => "VERBOSE: " + v.Message));
				return lines;
			}
		}

		[Fact]
		public void CmdletInfoCmdletsReportTheModuleAssembly()
		{
			string dll = Path.Combine(AppContext.BaseDirectory, "BelraVel.dll");
			string fileVersion = FileVersionInfo.GetVersionInfo(dll).FileVersion;
			string version = AssemblyName.GetAssemblyName(dll).Version.ToString();
			// Path appears twice and the file version twice, so five values come back; the file
			// version and the assembly version are read from the DLL separately because they can
			// differ.
			List<string> lines = Run("(Get-OmCmdletInfo).Path; Get-OmCmdletPath; Get-OmCmdletVersion; Get-OmCmdletFileVersion; Get-OmCmdletAssemblyVersion");
			Assert.Equal(new[] { dll, dll, fileVersion, fileVersion, version }, lines);
		}

		[Fact]
		public void GetOmTimeZoneNamesGivesTheZoneLinks()
		{
			List<string> names = Run("Get-OmTimeZoneNames | ForEach-Object { $_ }");
			Assert.Equal(global::TalvoBex.timezoneinfo.getLinuxTimeZoneNames(), names);
			Assert.Contains("Europe/Berlin", names);
		}

		[Fact]
		public void LogCmdletsWriteTheirLinesIntoTheWeekdayFile()
		{
			string root = Path.Combine(Path.GetTempPath(), "omlog" + Guid.NewGuid().ToString("N"));
			string dir = Path.Combine(root, "sub");
			try
			{
				List<string> lines = Run("param($d) Initialize-OmLog -Path $d -File om; Write-OmLogMessage $d om m0; "
					+ "Write-OmLogMessage $d om m1 -LogLevel Warning; Write-OmLogMessage $d om m2 -LogLevel Loud; "
					+ "Write-OmLogInfoMessage $d om m3; Write-OmLogWarningMessage $d om m4; Write-OmLogErrorMessage $d om m5; "
					+ "Write-OmLogDebugMessage $d om m6; Get-OmLogCompleteFilePath $d om", dir);
				// Only Get-OmLogCompleteFilePath writes output, and the unknown level 'Loud' gives
				// one error, so the list holds exactly the path and then that error.
				Assert.Equal(2, lines.Count);
				Assert.Matches(@"^om\.[1-7]\.log$", Path.GetFileName(lines[0]));
				Assert.Equal(dir, Path.GetDirectoryName(lines[0]));
				Assert.Contains("Unknown log level 'Loud'", lines[1]);
				string[] log = File.ReadAllLines(lines[0]);
				Assert.Contains("---Start !!!---", log);
				Assert.Contains(log, l => l.EndsWith("Info: Path:'" + Path.Combine(AppContext.BaseDirectory, "BelraVel.dll") + "'"));
				// Drops everything up to the first ") ", so "x) Info: m0" becomes "Info: m0"; m2
				// is missing because its level was rejected.
				string[] messages = log.Where(l => l.Contains(": m")).Select(l => l.Substring(l.IndexOf(") ") + 2)).ToArray();
				Assert.Equal(new[] { "Info: m0", "Warning: m1", "Info: m3", "Warning: m4", "Exception: m5", "Debug: m6" }, messages);
			}
			finally
			{
				if (Directory.Exists(root))
				{
					Directory.Delete(root, true);
				}
			}
		}

		[Fact]
		public void SyslogFirewallAddsRulesAndRestartsTheServiceThenDeletesThem()
		{
			Environment.SetEnvironmentVariable(Services, "eventlog,omsyslog");
			try
			{
				// The second rule listing prints nothing, as the assertion shows, because
				// Close-OmSyslogFirewall deletes both rules.
				List<string> lines = Run("Open-OmSyslogFirewall -Verbose; (New-Object HNetCfg.FwPolicy2).Rules | % Name; "
					+ "Close-OmSyslogFirewall; (New-Object HNetCfg.FwPolicy2).Rules | % Name");
				Assert.Equal(new[] { "TCP and UDP Rules added", "OM TCP514", "OM UDP514", "TCP and UDP Rules deleted",
					"VERBOSE: Added TCP 514 Rule", "VERBOSE: Added UDP 514 Rule", "VERBOSE: Stopped Syslog Service", "VERBOSE: Started Syslog Service" }, lines);
			}
			finally
			{
				Environment.SetEnvironmentVariable(Services, null);
			}
		}

		// OpenSyslog.cs: without the omsyslog service the message was set but never written.
		[Fact]
		public void OpenOmSyslogFirewallWithoutTheServiceSaysSoAndAddsNoRule()
		{
			// Null means no service is installed, so the cmdlet stops before it adds a rule and
			// the listing is empty.
			Environment.SetEnvironmentVariable(Services, null);
			List<string> lines = Run("Open-OmSyslogFirewall; (New-Object HNetCfg.FwPolicy2).Rules | % Name");
			Assert.Equal(new[] { "Syslog service not found, aborting firewall operation" }, lines);
		}
	}
}
