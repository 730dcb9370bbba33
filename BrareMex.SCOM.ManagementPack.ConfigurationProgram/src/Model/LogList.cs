/*
 * Builds a list of the .log files found in AppLogPath and classifies each by its file-name prefix.
 * GetFiles creates one Log per file with its full path, name and last write time. Disposing the
 * list disposes each entry and then empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model
{
    public class LogList : List<Log>, IDisposable
    {
        public LogList()
        {
        }

        public void Dispose()
        {
            Dispose(true);            
        }

        protected virtual void Dispose(bool disposing)
        {
            foreach (var item in this)
            {
                item.Dispose();
            }
            Clear();
        }


        /// <summary>
        /// Returns null if AppLogPath does not exist or anything throws, with the message logged.
        /// Returns an empty list when the folder has no .log files. Files matching none of the
        /// prefixes are still listed, with no LogType set here.
        /// </summary>
        internal static LogList GetFiles()
        {
            try
            {
                Settings appSettings = new Settings();
                if (Directory.Exists(appSettings.AppLogPath))
                {
                    LogList loglist = new LogList();
                    string[] logdir = Directory.GetFiles(appSettings.AppLogPath, "*.log");
                    foreach (string file in logdir)
                    {
                        FileInfo fi = new FileInfo(file);
                        Log log = new Log();
                        log.Path = fi.FullName;
                        log.Name = log.DisplayName = fi.Name;
                        log.Date = fi.LastWriteTime;
                        // Prefix checks are case-sensitive, and only the first matching branch
                        // applies.
                        if (log.Name.StartsWith("ommpconfig"))
                        {
                            log.LogType = LogType.Config;
                        }
                        else if (log.Name.StartsWith("InterfaceState"))
                        {
                            log.LogType = LogType.StateInterface;
                            // For state logs, the prefix is dropped from the display name, and the
                            // text between the prefix and the first dot becomes the group. For
                            // example, InterfaceStateCore.log gives DisplayName Core.log and
                            // GroupName Core.
                            log.DisplayName = log.Name.Substring("InterfaceState".Length);
                            log.GroupName = log.Name.Substring("InterfaceState".Length, log.Name.IndexOf(".") - "InterfaceState".Length);
                        }
                        else if (log.Name.StartsWith("GateState"))
                        {
                            log.LogType = LogType.StateGate;
                            log.DisplayName = log.Name.Substring("GateState".Length);
                            // Same split as for InterfaceState: GateStateEdge.log gives
                            // DisplayName Edge.log and GroupName Edge.
                            log.GroupName = log.Name.Substring("GateState".Length, log.Name.IndexOf(".") - "GateState".Length);
                        }
                        else if (log.Name.StartsWith("DiscoverGateInterfaces"))
                        {
                            log.LogType = LogType.DiscoveryInterface;
                        }
                        else if (log.Name.StartsWith("DiscoverGates"))
                        {
                            log.LogType = LogType.DiscoveryGate;
                        }
                        else if (log.Name.StartsWith("Monitor-OMGates"))
                        {
                            log.LogType = LogType.MonitorScript;
                        }
                        loglist.Add(log);
                    }
                    return loglist;
                }
                else
                {
                    Helper.WriteOutput("Directory " + appSettings.AppLogPath + " NOT FOUND");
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
