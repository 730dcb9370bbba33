using System;
using System.Diagnostics;
using System.IO;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers
{
    /// <summary>
    /// The program's log and the licence values that Settings.Load fills.
    /// </summary>
    public static class Helper
    {
        private static readonly object g_lock = new object();

        /// <summary>
        /// The open log, ommpconfig.log in the application log folder. Opened by the first
        /// WriteOutput; MainViewModel.Cleanup disposes it and sets it to null.
        /// </summary>
        public static StreamWriter g_log;

        /// <summary>
        /// True when the licence sets no limits.
        /// </summary>
        public static bool? LicenseFree { get; set; }

        /// <summary>
        /// True when a licence is activated.
        /// </summary>
        public static bool? LicenseEnabled { get; set; }

        /// <summary>
        /// Number of gateways the licence allows: negative means unlimited, zero none.
        /// </summary>
        public static int? LicenseMaxUsers { get; set; }

        /// <summary>
        /// Last day the licence is valid; null when it has no date.
        /// </summary>
        public static DateTime? LicenseDateLimit { get; set; }

        /// <summary>
        /// Writes a time-stamped line to the trace and to the log. A log that cannot be written
        /// leaves only the trace line.
        /// </summary>
        public static void WriteOutput(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
            Trace.WriteLine(line);
            lock (g_lock)
            {
                try
                {
                    if (g_log == null)
                    {
                        string folder = new Settings().AppLogPath;
                        Directory.CreateDirectory(folder);
                        FileStream fs = new FileStream(Path.Combine(folder, "ommpconfig.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        g_log = new StreamWriter(fs);
                        g_log.AutoFlush = true;
                    }
                    g_log.WriteLine(line);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("WriteOutput: " + ex.Message);
                }
            }
        }

        public static void WriteOutput(Exception ex)
        {
            WriteOutput("EXCEPTION: " + ex.ToString());
        }
    }
}
