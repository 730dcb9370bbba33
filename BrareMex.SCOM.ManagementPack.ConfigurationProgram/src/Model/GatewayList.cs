/*
 * Holds the program's gateways as a list and stores them as JSON in Gateways.txt under
 * AppDataPath. ReadFromFile loads that file and SaveAsFile rewrites it, each through a
 * SafeFileStream opened with a 20-second TryOpen. BackupSettingsFiles copies the existing file
 * into a Backup folder under a timestamped name. Disposing the list disposes each gateway and then
 * empties the list.
 */
using System;
using System.Collections.Generic;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using System.IO;
using TalvoBex;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model
{
    public class GatewayList : List<Gateway>, IDisposable
    {
        /// <summary>
        /// Set once the first backup in this process succeeds; while it is set, later calls make no
        /// further copy. It is reset to null on an exception, so the next call tries again.
        /// </summary>
        private static string g_sBackupPath = null;
        public GatewayList()
        {
        }

        public void Dispose()
        {
            Dispose(true);            
        }

        protected virtual void Dispose(bool disposing)
        {
            // Each contained gateway is disposed before the list is emptied.
            foreach (var item in this)
            {
                item.Dispose();
            }
            Clear();
        }


        internal int EnabledCount
        {
            get
            {
                int enabled = 0;
                foreach (Gateway item in this)
                {
                    if (item.Enabled)
                        enabled++;
                }
                return enabled;
            }
        }


        /// <summary>
        /// Returns the first gateway whose Identity equals the given one, ignoring case, or null
        /// when none matches.
        /// </summary>
        internal Gateway FindGatewayByIdentity(string identity)
        {
            foreach (Gateway item in this)
            {
                if (string.Compare(identity, item.Identity, true) == 0)
                {
                    return item;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns true whenever Gateways.txt exists and no exception occurs, even when no copy is
        /// made because a backup was already taken. Returns false if the file is missing or copying
        /// fails (the error is logged). Copies are named Gateways.yyyyMMddHHmmss.txt from local
        /// time.
        /// </summary>
        internal bool BackupSettingsFiles()
        {
            try
            {
                Settings appSettings = new Settings();

                if (File.Exists(Path.Combine(appSettings.AppDataPath, "Gateways.txt")))
                {
                    if (string.IsNullOrEmpty(g_sBackupPath))
                    {
                        g_sBackupPath = Path.Combine(appSettings.AppDataPath, "Backup");
                        if (!Directory.Exists(g_sBackupPath))
                        {
                            Directory.CreateDirectory(g_sBackupPath);
                        }
                        File.Copy( 
                            Path.Combine(appSettings.AppDataPath, "Gateways.txt") 
                            , Path.Combine(g_sBackupPath, "Gateways." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt")
                            , true);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Helper.WriteOutput(ex);
                g_sBackupPath = null;
            }
            return false;
        }


        /// <summary>
        /// FileMode.Create truncates any existing file. If TryOpen does not succeed within 20
        /// seconds, nothing is written. Exceptions are not caught here and reach the caller.
        /// </summary>
        internal void SaveAsFile()
        {
            Settings appSettings = new Settings();
            using (SafeFileStream fs = new SafeFileStream(Path.Combine(appSettings.AppDataPath, "Gateways.txt"), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {                
                if (fs.TryOpen(new TimeSpan(0,0,20)))
                {
                    StreamWriter sr = new StreamWriter(fs.UnderlyingStream);                    
                    string s = JsonSerializerHelper.JsonSerialize(this);
                    sr.Write(s);
                    sr.Close();                    
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing, empty or whitespace, or cannot be opened within
        /// 20 seconds. It also returns null when an exception occurs, which is logged. Otherwise it
        /// returns the list deserialized from the file's JSON.
        /// </summary>
        internal static GatewayList ReadFromFile()
        {
            try
            {
                Settings appSettings = new Settings();
                if (File.Exists(Path.Combine(appSettings.AppDataPath, "Gateways.txt")))
                {
                    using (SafeFileStream fs = new SafeFileStream(Path.Combine(appSettings.AppDataPath, "Gateways.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {                        
                        if (fs.TryOpen(new TimeSpan(0, 0, 20)))
                        {
                            StreamReader sr = new StreamReader(fs.UnderlyingStream);                        
                            string json = sr.ReadToEnd();
                            if (!string.IsNullOrWhiteSpace(json))
                            {
                                GatewayList oNew = JsonSerializerHelper.JsonDeserialize<GatewayList>(json);
                                sr.Close();
                                fs.Close();
                                return oNew;
                            }
                            sr.Close();
                            fs.Close();
                        }                        
                    }
                }
                else
                {
                    Helper.WriteOutput(Path.Combine(appSettings.AppDataPath, "Gateways.txt") + " NOT FOUND");
                }
            }
            catch (Exception ex)
            {
                Helper.WriteOutput(ex);
            }
            return null;
        }
    }
}
