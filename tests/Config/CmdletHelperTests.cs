using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using Xunit;

namespace Tests.Config
{
	// BrareMexConfig's CmdletHelper, compiled here by link, runs the cmdlets as the Add/Edit gateway dialog does,
	// against the gateway stand-in stubs/device (settings OMG_DEVICE_*, with its defaults). It imports
	// the module BrareMex by name, so the module is installed as users install it: a folder BrareMex
	// in PSModulePath, whose manifest loads the module built beside the tests.
	public class CmdletHelperTests
	{
		private static readonly string User = Tests.Omg.OmgCmdletTests.Setting("OMG_DEVICE_USER", "admin");
		private static readonly string Password = Tests.Omg.OmgCmdletTests.Setting("OMG_DEVICE_PASSWORD", "admin");

		static CmdletHelperTests()
		{
			string modules = Path.Combine(AppContext.BaseDirectory, "installed");
			Directory.CreateDirectory(Path.Combine(modules, "BrareMex"));
			File.WriteAllText(Path.Combine(modules, "BrareMex", "BrareMex.psd1"), "@{ ModuleVersion = '1.0.0'; NestedModules = @('"
				+ Path.Combine(AppContext.BaseDirectory, "BrareMex.psd1") + "'); CmdletsToExport = '*' }");
			Environment.SetEnvironmentVariable("PSModulePath", modules + Path.PathSeparator + Environment.GetEnvironmentVariable("PSModulePath"));
			// The discovery address is a session variable of the module: the stand-in's address.
			Run("Set-Variable", new Dictionary<string, object> { { "Name", "OmgBroadcastAddress" }, { "Value", Tests.Omg.OmgCmdletTests.Address } });
		}

		private static Collection<PSObject> Run(string cmdlet, Dictionary<string, object> parameters)
		{
			string error;
			object output;
			Assert.True(CmdletHelper.RunCmdlet(cmdlet, parameters, out error, out output), error);
			return (Collection<PSObject>)output;
		}

		// Parameters as the dialog passes them: the gateway's identity, user, password and timeout.
		private static Dictionary<string, object> Gateway(params object[] more)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object> { { "Identity", Tests.Omg.OmgCmdletTests.Serial }, { "UserName", User }, { "Timeout", 5000 } };
			for (int i = 0; i < more.Length; i += 2)
			{
				parameters[(string)more[i]] = more[i + 1];
			}
			return parameters;
		}

		private static string OnBox(string command, params object[] login)
		{
			return string.Join("\n", Run("Invoke-OmCommand", Gateway(new object[] { "Command", command }.Concat(login).ToArray())).Select(o => o.ToString()));
		}

		[Fact]
		public void AnSshKeyInstalledThroughTheHelperLogsIn()
		{
			string key = Path.Combine(Path.GetTempPath(), "omgkey" + Guid.NewGuid().ToString("N"));
			try
			{
				Process.Start("ssh-keygen", new[] { "-q", "-t", "ed25519", "-N", "", "-C", "test@omg", "-f", key }).WaitForExit();
				PSObject imported = Assert.Single(Run("Import-OmSshKey", Gateway("KeyFile", key + ".pub", "UserPassword", Password)));
				Assert.Equal("Success", imported.BaseObject);
				Assert.Equal("logged in", OnBox("echo logged in", "UserKeyFile", key));
			}
			finally
			{
				File.Delete(key);
				File.Delete(key + ".pub");
			}
		}

		// CmdletHelper.cs:478-490: each object of the script run is handed back (here its errors, the
		// scripts being one pipeline), not the whole output once per object.
		[Fact]
		public void ScriptRunGivesEachObject()
		{
			string output;
			List<object> objects;
			Assert.True(CmdletHelper.RunCmdlet(new[] { "Write-Error one; Write-Error two" }, out output, out objects), output);
			Assert.Equal(new[] { "one", "two" }, objects.Select(o => o.ToString()));
		}
	}
}
