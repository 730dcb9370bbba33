/*
 * Writes to rolling text log files from PowerShell. Every cmdlet here opens the log through
 * LogHelper.OpenLog with its Path and File parameters, writes once, and closes the log in the same
 * Run call, so no logger stays open between records or invocations. Initialize-OmLog writes a
 * start banner with assembly details. The Write- cmdlets inherit Path and File from it but replace
 * Run, so they write only the message. Get-OmLogCompleteFilePath opens the log only to learn the
 * file name the logger resolved.
 */
using System;
using System.Diagnostics;
using System.Management.Automation;
using LANRORIA.Logger.Logging;
using System.IO;
using LANRORIA.Logger.Logging.Loggers;
using System.Reflection;

namespace BelraVel
{
    // --------------------------------------------------------------

    internal static class LogHelper
    {
        /// <summary>
        /// Creates the directory if needed, then builds, configures and opens a FileLogger. The
        /// caller owns the returned logger and must Close it.
        /// </summary>
        internal static FileLogger OpenLog(string sPath, string sFile)
        {
            // CreateDirectory also creates any missing parent folders, so a nested path such as
            // a\b\c works on first use.
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            // The file name is a pattern. Path "C:\Logs" with File "setup" passes
            // "C:\Logs\setup.{weekday}.log" to the logger, which fills in {weekday}.
            FileLogger log = LANRORIA.Logger.Logging.Logger.CreateFileLogger
                (Path.Combine(sPath, sFile + ".{weekday}.log"),
                 "{timestamp}: ({threadid}) {levelname}: {message}" + Environment.NewLine);

            // All settings are applied before Open so they are in force for the first write.
            log.Level = Level.All;
            log.IsExceptionAutoFlushEnabled = true;
            log.AutoFlushInterval = 1;
            log.IsContextEnabled = true;
            log.Open();
            return log;
        }
    }

    // --------------------------------------------------------------

    [Cmdlet("Initialize", "OmLog")]
    public class InitOmLog : OmCmdlet
    {
        /// <summary>
        /// Backing field for Path. It is bound from a positional or piped property and must not be
        /// empty.
        /// </summary>
        private string m_sPath;
        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Path to directory with file to write the message in.")]
        [ValidateNotNullOrEmpty]
        public string Path
        {
            get { return m_sPath; }
            set { m_sPath = value; }
        }


        private string m_sFile;
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Name of file (without extension) to write the message in.")]
        [ValidateNotNullOrEmpty]
        public string File
        {
            get { return m_sFile; }
            set { m_sFile = value; }
        }

        /// <summary>
        /// Opens the log, writes a start marker, then records where the assembly that invoked Run
        /// lives and which version it has.
        /// </summary>
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);
            log.Log(Level.Info, Environment.NewLine + "---Start !!!---");

            // Run is called from OmCmdlet.ProcessRecord, so the calling assembly is this one.
            Assembly assembly =  System.Reflection.Assembly.GetCallingAssembly();
            string filePath = assembly.Location;
            log.Log(Level.Info, string.Format("Path:'{0}'", filePath));
            log.Log(Level.Info, string.Format("Version:'{0}'", assembly.GetName().Version.ToString()));

            // Failures while reading file version info or attributes are swallowed, so the log
            // still gets its path written and is closed.
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
                log.Log(Level.Info, string.Format("FileVersion: '{0}'", info.FileVersion));

                // Only attributes declared on the assembly itself are read, and each of the five
                // known kinds found adds one line.
                foreach (Attribute a in assembly.GetCustomAttributes(false))
                {
                    if (a is System.Reflection.AssemblyTitleAttribute)
                    {
                        log.Log(Level.Info, string.Format("Title: '{0}'", (a as System.Reflection.AssemblyTitleAttribute).Title));
                    }
                    else if (a is System.Reflection.AssemblyCompanyAttribute)
                    {
                        log.Log(Level.Info, string.Format("Company: '{0}'", (a as System.Reflection.AssemblyCompanyAttribute).Company));
                    }
                    else if (a is System.Reflection.AssemblyCopyrightAttribute)
                    {
                        log.Log(Level.Info, string.Format("Copyright: '{0}'", (a as System.Reflection.AssemblyCopyrightAttribute).Copyright));
                    }
                    else if (a is System.Reflection.AssemblyDescriptionAttribute)
                    {
                        log.Log(Level.Info, string.Format("Description: '{0}'", (a as System.Reflection.AssemblyDescriptionAttribute).Description));
                    }
                    else if (a is System.Reflection.AssemblyTrademarkAttribute)
                    {
                        log.Log(Level.Info, string.Format("Trademark: '{0}'", (a as System.Reflection.AssemblyTrademarkAttribute).Trademark));
                    }
                }
            }
            catch
            {
            }

            // The resolved log file name is shown only when the caller passes -Verbose.
            WriteVerbose(log.ActualFilePath);
            log.Close();
        }
    }



    // --------- 

    [Cmdlet("Write", "OmLogMessage")]
    public class WriteOmLogMessage : InitOmLog
    {
        /// <summary>
        /// Positional slot 2 follows Path and File, so "Write-OmLogMessage dir name text" binds in
        /// that order.
        /// </summary>
        private string m_sMessage;
        [Parameter(Position = 2, Mandatory = true, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Message to write in the file.")]
        [ValidateNotNullOrEmpty]
        public string Message
        {
            get { return m_sMessage; }
            set { m_sMessage = value; }
        }

        /// <summary>
        /// Defaults to Info when -LogLevel is not given.
        /// </summary>
        private Level m_LogLevel = Level.Info;
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "LogLevel, (available values: Debug, Verbose, Info, Warning, Exception)")]
        [ValidateNotNullOrEmpty]
        public string LogLevel
        {
            // Exposed as a string for PowerShell binding; the setter turns the name into a Level
            // through Level.GetLevel.
            get { return m_LogLevel.Name; }
            set
            {
                m_LogLevel = Level.GetLevel(value);
            }
        }

        /// <summary>
        /// Overrides the banner-writing Run, so only the message line is written, at the level
        /// chosen by -LogLevel.
        /// </summary>
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);

            log.Log(m_LogLevel, Message);
            log.Close();
        }
    }

    [Cmdlet("Write", "OmLogInfoMessage")]
    public class WriteOmLogInfoMessage : WriteOmLogMessage
    {
        /// <summary>
        /// Uses a fixed level; any -LogLevel value bound through the inherited parameter is
        /// ignored.
        /// </summary>
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);
            log.Log(Level.Info, Message);
            log.Close();
        }
    }

    [Cmdlet("Write", "OmLogWarningMessage")]
    public class WriteOmLogWarningMessage : WriteOmLogMessage
    {
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);
            log.Log(Level.Warning, Message);
            log.Close();
        }
    }

    [Cmdlet("Write", "OmLogErrorMessage")]
    public class WriteOmLogErrorMessage : WriteOmLogMessage
    {
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);
            // Error messages are written at Level.Exception.
            log.Log(Level.Exception, Message);
            log.Close();
        }
    }

    [Cmdlet("Write", "OmLogDebugMessage")]
    public class WriteOmLogDebugMessage : WriteOmLogMessage
    {
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);
            log.Log(Level.Debug, Message);
            log.Close();
        }
    }


    [Cmdlet("Get", "OmLogCompleteFilePath")]
    public class GetOmLogCompleteFilePath : InitOmLog
    {
        /// <summary>
        /// Opening the log creates the directory and applies the logger's name pattern, so the path
        /// written is the one the logger reports, not the raw pattern.
        /// </summary>
        public override void Run()
        {
            FileLogger log = LogHelper.OpenLog(Path, File);
            string filePath = log.ActualFilePath;
            log.Close();
            WriteObject(filePath);
        }
    }
}
