using System;
using System.IO;
using System.Xml.Serialization;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers
{
    /// <summary>
    /// Settings of the configuration program. The folders lie under the user's application data
    /// folder; the values that are kept (the main window placement) are written to Settings.xml in
    /// AppDataPath by Save and read back by Load. Load also fills the licence values of Helper.
    /// </summary>
    public class Settings
    {
        private static readonly Settings g_default = new Settings();

        /// <summary>
        /// The instance the program keeps its values in between Load and Save.
        /// </summary>
        public static Settings Default
        {
            get { return g_default; }
        }

        /// <summary>
        /// Folder of the program's data: Gateways.txt, its backups and the cmdlet report files.
        /// </summary>
        [XmlIgnore]
        public string AppDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "BrareMex", "ManagementPack");
            }
        }

        /// <summary>
        /// Folder of the log files that the Logs screen lists.
        /// </summary>
        [XmlIgnore]
        public string AppLogPath
        {
            get
            {
                return Path.Combine(AppDataPath, "Logs");
            }
        }

        /// <summary>
        /// Placement of the main window as written by the window's GetPlacement; null until saved.
        /// </summary>
        public string MainWindowPlacement { get; set; }

        private string SettingsFile
        {
            get { return Path.Combine(AppDataPath, "Settings.xml"); }
        }

        /// <summary>
        /// Reads the kept values from the settings file, when there is one, and sets the licence
        /// values of Helper. No licence source is installed with this program, so it runs
        /// unlicensed: not free, not enabled, no users and no date.
        /// </summary>
        public void Load()
        {
            try
            {
                if (File.Exists(SettingsFile))
                {
                    using (FileStream fs = new FileStream(SettingsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        Settings saved = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(fs);
                        this.MainWindowPlacement = saved.MainWindowPlacement;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.WriteOutput(ex);
            }
            Helper.LicenseFree = false;
            Helper.LicenseEnabled = false;
            Helper.LicenseMaxUsers = 0;
            Helper.LicenseDateLimit = null;
        }

        /// <summary>
        /// Writes the kept values to the settings file, creating AppDataPath if needed.
        /// </summary>
        public void Save()
        {
            try
            {
                Directory.CreateDirectory(AppDataPath);
                using (FileStream fs = new FileStream(SettingsFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    new XmlSerializer(typeof(Settings)).Serialize(fs, this);
                }
            }
            catch (Exception ex)
            {
                Helper.WriteOutput(ex);
            }
        }
    }
}
