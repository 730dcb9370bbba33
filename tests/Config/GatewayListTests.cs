using System;
using System.IO;
using System.Linq;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;
using Xunit;

namespace Tests.Config
{
	// BrareMexConfig's gateway list through its own Model, compiled here by link, with the user's application
	// data folder (XDG_CONFIG_HOME on this system) pointed at a fresh folder.
	public class GatewayListTests
	{
		[Fact]
		public void GatewaysAreSavedReadBackAndBackedUpBeforeTheNextSave()
		{
			string home = Path.Combine(Path.GetTempPath(), "omcfg" + Guid.NewGuid().ToString("N"));
			string before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			try
			{
				string data = new Settings().AppDataPath;
				Assert.StartsWith(home, data);
				Directory.CreateDirectory(data);
				Assert.Null(GatewayList.ReadFromFile());

				GatewayList list = new GatewayList();
				list.Add(new Gateway { Identity = "ABC", Name = "Office", IPAddress = "127.0.0.2", User = "admin", Password = "pw", Enabled = true });
				list.Add(new Gateway { Identity = "40123", DeactivatedByLicense = true });
				list.SaveAsFile();
				string saved = File.ReadAllText(Path.Combine(data, "Gateways.txt"));

				// Read back under the name it was saved by; DeactivatedByLicense is not kept.
				GatewayList read = GatewayList.ReadFromFile();
				Assert.Equal(new[] { "ABC", "40123" }, read.Select(g => g.Identity));
				Assert.Equal(new object[] { "Office", "127.0.0.2", "admin", "pw", true, 5000 },
					new object[] { read[0].Name, read[0].IPAddress, read[0].User, read[0].Password, read[0].Enabled, read[0].ConnectionTimeout });
				Assert.False(read[1].DeactivatedByLicense);

				// As the Add/Edit dialog's OK does: the same identity in other case replaces the
				// gateway instead of adding a second one; the old file goes to Backup first.
				Gateway edited = new Gateway { Identity = "abc", Name = "Renamed" };
				Gateway found = read.FindGatewayByIdentity(edited.Identity);
				Assert.Same(read[0], found);
				read[read.IndexOf(found)] = edited;
				Assert.True(read.BackupSettingsFiles());
				read.SaveAsFile();

				string backup = Assert.Single(Directory.GetFiles(Path.Combine(data, "Backup")));
				Assert.Matches(@"^Gateways\.\d{14}\.txt$", Path.GetFileName(backup));
				Assert.Equal(saved, File.ReadAllText(backup));
				Assert.Equal(new[] { "abc", "40123" }, GatewayList.ReadFromFile().Select(g => g.Identity));
				Assert.Equal("Renamed", GatewayList.ReadFromFile()[0].Name);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
				if (Directory.Exists(home))
				{
					Directory.Delete(home, true);
				}
			}
		}
	}
}
