/*
 * Runs PowerShell commands for the configuration program and prepares the folders that its reports
 * and console output use. Single commands run on one shared runspace. That runspace is created on
 * first use and imports the BrareMex module once. It hands out one pipeline at a time under a
 * mutex, which RunCmdlet releases when the command ends. FreeResources removes the module and
 * tears the runspace down. When a console output file or a list of script lines is given, the
 * commands run instead as script text in a fresh runspace that exists only for that call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Management.Automation;
using System.Linq;
using System.Threading;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers
{
    public class CmdletHelper
    {
        /// <summary>
        /// Shared by every single-command RunCmdlet call. GetPipelineOmg creates the session state
        /// and runspace together. If either is null, the next call builds a new runspace and
        /// imports the module again.
        /// </summary>
        private static InitialSessionState currentRunspaceConfigurationOmg;
        private static Runspace currentRunspaceOmg;
        /// <summary>
        /// Last pipeline handed out by GetPipelineOmg; FreeResources runs Remove-Module only while
        /// this is set.
        /// </summary>
        private static Pipeline currentPipelineOmg;
        /// <summary>
        /// Serializes use of the shared runspace. It is created unowned on first use and taken in
        /// GetPipelineOmg. The RunCmdlet overload that took it releases it, both on success and in
        /// each catch.
        /// </summary>
        private static Mutex mxOmg;

        public CmdletHelper()
        {
        }

        private static string _reportFilePath;
        /// <summary>
        /// Builds AppDataPath\omg_cmdlet\report.htm and creates the omg_cmdlet folder if needed. It
        /// then proves the folder is writable by creating and deleting a probe named
        /// report.htmwritetest. The path is cached only after that succeeds. On any exception the
        /// getter logs it and returns an empty string without caching, so the next read tries
        /// again.
        /// </summary>
        public static string ReportFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_reportFilePath))
                {
                    string path;

                    try
                    {
                        path = Settings.Default.AppDataPath;
                        path = Path.Combine(path, "omg_cmdlet");
                        path = Path.Combine(path, "report.htm");
                        FileInfo filePath = new FileInfo(path);
                        if (!System.IO.Directory.Exists(filePath.DirectoryName) && filePath.DirectoryName != null)
                        {
                            System.IO.Directory.CreateDirectory(filePath.DirectoryName);
                        }
                        System.IO.File.Create(path + "writetest").Close();
                        System.IO.File.Delete(path + "writetest");
                    }
                    catch (Exception ex)
                    {
                        Helper.WriteOutput("Get ReportFilePath EXCEPTION: " + ex.Message);
                        return string.Empty;
                    }

                    
                    _reportFilePath = path;
                    return path;
                }
                return _reportFilePath;
            }
        }

        private static string _reportFilePathRel;
        /// <summary>
        /// Copies every file in the omg_cmdlet folder into AppDataPath\report, and every file of
        /// its images subfolder into report\images, overwriting earlier copies. It then caches
        /// AppDataPath plus "/report/report.htm". The write probe name is concatenated onto the
        /// AppDataPath string, not joined as a path. Any exception returns an empty string and
        /// caches nothing, so the copy is retried on the next read. This includes an empty
        /// ReportFilePath and a missing images folder.
        /// </summary>
        public static string ReportFilePathRel
        {
            get
            {
                if (string.IsNullOrEmpty(_reportFilePathRel))
                {
                    string folder = Settings.Default.AppDataPath;
                    try
                    {
                        System.IO.File.Create(folder + "writetest").Close();
                        System.IO.File.Delete(folder + "writetest");

                        FileInfo orginalFile = new FileInfo(ReportFilePath);

                        folder = Path.Combine(folder, "report");
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                        foreach (FileInfo file in orginalFile.Directory.GetFiles())
                        {
                            File.Copy(file.FullName, Path.Combine(folder, file.Name), true);
                        }
                        folder = Path.Combine(folder, "images");
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        DirectoryInfo orginalDirImages = new DirectoryInfo(Path.Combine(orginalFile.Directory.FullName, "images"));
                        foreach (FileInfo file in orginalDirImages.GetFiles())
                        {
                            File.Copy(file.FullName, Path.Combine(folder, file.Name), true);
                        }

                        // Once this is cached, later reads skip the copying, so report files
                        // written afterwards are not copied again.
                        _reportFilePathRel = Settings.Default.AppDataPath + @"/report/report.htm";
                    }
                    catch (Exception ex)
                    {
                        Helper.WriteOutput("Get ReportFilePath EXCEPTION: " + ex.Message);
                        return string.Empty;
                    }
                    
                }
                else
                {
                    return _reportFilePathRel;
                }
                return _reportFilePathRel;
            }
        }

        private static string _consoleOutputPath;
        /// <summary>
        /// Same scheme as ReportFilePath, for AppDataPath\omg_cmdlet\console_output. The folder is
        /// created and a probe named console_outputwritetest is written and deleted. The path is
        /// cached only on success; otherwise an empty string is returned.
        /// </summary>
        public static string ConsoleOutputFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_consoleOutputPath))
                {
                    string path;

                    try
                    {
                        path = Settings.Default.AppDataPath;
                        path = Path.Combine(path, "omg_cmdlet");
                        path = Path.Combine(path, "console_output");
                        FileInfo filePath = new FileInfo(path);
                        if (!System.IO.Directory.Exists(filePath.DirectoryName) && filePath.DirectoryName != null)
                        {
                            System.IO.Directory.CreateDirectory(filePath.DirectoryName);
                        }
                        System.IO.File.Create(path + "writetest").Close();
                        System.IO.File.Delete(path + "writetest");
                    }
                    catch (Exception ex)
                    {
                        Helper.WriteOutput("Get ConsoleFilePath EXCEPTION: " + ex.Message);
                        return string.Empty;
                    }


                    _consoleOutputPath = path;
                    return path;
                }
                return _consoleOutputPath;
            }
        }

        public static int GetVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Real-Time Communications"))
                {
                    if (key == null)
                    {
                        Helper.WriteOutput("CheckVersion: Registry read failed");
                        return 0;
                    }
                    object productVersion = key.GetValue("ProductVersion");
                    if (productVersion == null)
                    {
                        Helper.WriteOutput("CheckVersion: Registry read failed");
                        return 0;
                    }
                    string[] versionParts = productVersion.ToString().Split('.');
                    if (versionParts.Length == 4)
                    {
                        string buildPart = versionParts[2];
                        int build = 0;
                        if (int.TryParse(buildPart, out build))
                        {
                            return build;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.WriteOutput("CheckVersion EXCEPTION: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Returns a new pipeline on the shared runspace with the mutex held, or null if the mutex
        /// is not acquired within 55 seconds. On first use, or after the runspace or session state
        /// was cleared, it opens a default runspace and imports BrareMex through RunCmdlet. That
        /// nested call comes back here, finds the runspace set, and takes and releases the mutex
        /// itself. If the import fails, the runspace is closed, both fields are cleared and an
        /// exception is thrown.
        /// </summary>
        private static Pipeline GetPipelineOmg()
        {
            if (mxOmg == null)
            {
                mxOmg = new Mutex(false);
            }
            //open pipeline
            if (currentRunspaceConfigurationOmg == null || currentRunspaceOmg == null)
            {
                string sError;
                object oResult;
                Dictionary<string, object> oParams;

                currentPipelineOmg = null;
                Helper.WriteOutput("Cmdlet: new Runspace");
                currentRunspaceConfigurationOmg = InitialSessionState.CreateDefault();
                currentRunspaceOmg = RunspaceFactory.CreateRunspace(currentRunspaceConfigurationOmg);
                currentRunspaceOmg.Open();

                oParams = new Dictionary<string, object>();
                oParams.Add("Name", "BrareMex");
                if (RunCmdlet("Import-Module", oParams, out sError, out oResult) == false)
                {
                    if (currentRunspaceOmg != null) { currentRunspaceOmg.Close(); }
                    currentRunspaceOmg = null; currentRunspaceConfigurationOmg = null;
                    Helper.WriteOutput("Can't initialize BrareMex Powershell " + sError);
                    throw new Exception("Can't initialize BrareMex Powershell " + sError);
                }
            }
            if (mxOmg.WaitOne(55000))
            {
                currentPipelineOmg = currentRunspaceOmg.CreatePipeline();
            }
            else
            {
                return null;
            }
            return currentPipelineOmg;
        }


        /// <summary>
        /// 1) unimport module
        /// 2) close pipeline
        /// 3) close runspace
        /// </summary>
        public static void FreeResources()
        {
            // A failed Remove-Module closes and clears the runspace at once, so the close further
            // down is skipped. Because Remove-Module goes through GetPipelineOmg, a runspace
            // cleared by an earlier exception is rebuilt just to remove the module.
            if (currentPipelineOmg != null)
            {
                Dictionary<string, object> oParams = new Dictionary<string, object>();
                oParams.Add("Name", "BrareMex");
                string sError;
                object oResult;
                if (RunCmdlet("Remove-Module", oParams, out sError, out oResult) == false)
                {
                    if (currentRunspaceOmg != null) { currentRunspaceOmg.Close(); }
                    currentRunspaceOmg = null; currentRunspaceConfigurationOmg = null;
                }
                Collection<PSObject> results = oResult as Collection<PSObject>;
                if (results != null)
                {
                    results.Clear();
                }
                currentPipelineOmg?.Dispose();
            }
            currentPipelineOmg = null;
            if (currentRunspaceOmg != null)
            {
                currentRunspaceOmg.Close();
                currentRunspaceOmg.Dispose();
            }
            currentRunspaceOmg = null;
            currentRunspaceConfigurationOmg = null;
            // With the mutex nulled, the next GetPipelineOmg call creates a fresh one along with a
            // new runspace.
            if (mxOmg != null)
            {
                mxOmg.Close();
                mxOmg = null;
            }
            mxOmg = null;
        }

        /// <summary>
        /// 1) create pipeline
        /// 2) run commands
        /// 3) returns both string and objects
        /// </summary>
        public static bool RunCmdlet(string argsCmdLet, Dictionary<string, object> argDicParams, out string outputstring, out object outputobjects)
        {
            return RunCmdlet(argsCmdLet, argDicParams, out outputstring, out outputobjects, null);
        }

        /// <summary>
        /// Escapes a value for use inside a double-quoted PowerShell string. Backticks are doubled
        /// first, so the backticks added before quotes and dollar signs are not doubled again. For
        /// example, a"$b becomes a`"`$b.
        /// </summary>
        private static string EscapeForPowerShell(string value)
        {
            return value.Replace("`", "``").Replace("\"", "`\"").Replace("$", "`$");
        }

        /// <summary>
        /// 1) create pipeline
        /// 2) run commands
        /// 3) returns both string and objects
        /// </summary>
        public static bool RunCmdlet(string argsCmdLet, Dictionary<string, object> argDicParams, out string outputstring, out object outputobjects, string argSConsoleOutputFile)
        {
            outputstring = null; outputobjects = null;
            if (String.IsNullOrEmpty(argsCmdLet))
            {
                outputstring = "Cmdlet must not be empty";
                return false;
            }

            // With an output file, the command becomes script text and runs through the
            // string-array overload. That overload uses its own runspace with BrareMex imported,
            // not the shared runspace and mutex, and returns its objects as a List<object>.
            if (!string.IsNullOrEmpty(argSConsoleOutputFile))
            {
                string cmdlettext = argsCmdLet;
                if (argDicParams != null && argDicParams.Count > 0)
                {
                    // Each parameter becomes " -Key value". Bools become $True or $False, strings
                    // are quoted and escaped, other values use their ToString text, and null
                    // leaves nothing after the name. For example, Get-X with Name="a" and
                    // Force=true gives Get-X -Name "a" -Force $True.
                    cmdlettext = argDicParams.Aggregate(cmdlettext, (current, kv) => current + string.Format(" -{0} {1}", kv.Key, ((kv.Value is bool) ? "$" + kv.Value : ((kv.Value is string) ? "\"" + EscapeForPowerShell(kv.Value.ToString()) + "\"" : (kv.Value))??"")));
                }
                // Redirects the command's output into the file. With the example above and
                // out.txt, the script is Get-X -Name "a" -Force $True > "out.txt".
                cmdlettext += string.Format(@" > ""{0}""", EscapeForPowerShell(argSConsoleOutputFile));
                List<object> outputobjectsNew;
                bool returncode = RunCmdlet(new[] {cmdlettext}, out outputstring, out outputobjectsNew);
                outputobjects = outputobjectsNew;
                return returncode;
            }
            
            
            StringBuilder sb = new StringBuilder();
            Helper.WriteOutput("Cmdlet: create Pipeline for Command " + argsCmdLet);
            // The using block disposes the pipeline on every exit. A null pipeline means the mutex
            // was not obtained, so no release is due on that return.
            using (Pipeline pipelineallcmdlets = GetPipelineOmg())
            {
                if (pipelineallcmdlets == null)
                {
                    Helper.WriteOutput("Cmdlet: CANT create Pipeline for Command " + argsCmdLet);
                    return false;
                }
                Command runCommand = new Command(argsCmdLet);
                
                //alow for parameters in cmdlets
                if (argDicParams != null && argDicParams.Count > 0)
                {
                    foreach (KeyValuePair<string, object> item in argDicParams)
                    {
                        Helper.WriteOutput("Cmdlet: Add Param " + item.Key + "=" + (item.Value==null ? "null" : item.Value.ToString()));
                        // Parameters are passed as typed objects here, so no escaping is needed on
                        // this path.
                        runCommand.Parameters.Add(item.Key, item.Value);
                    }
                }
                pipelineallcmdlets.Commands.Add(runCommand);

                try
                {
                    PipelineReader<PSObject> inputreader = pipelineallcmdlets.Output;
                    PipelineReader<object> errorreader = pipelineallcmdlets.Error;
                    Helper.WriteOutput("Cmdlet: Invoke Pipeline");
                    // The returned Collection<PSObject> becomes outputobjects, which FreeResources
                    // casts back. The output and error readers are then drained, and every item's
                    // ToString text is appended as a line of the output string.
                    Collection<PSObject> returnobject = pipelineallcmdlets.Invoke();
                    outputobjects = returnobject;

                    Helper.WriteOutput("Cmdlet: returnobjects: " + returnobject.Count);
                    foreach (PSObject o in returnobject)
                    {
                        sb.AppendLine(o.ToString());
                    }
                    Helper.WriteOutput("Cmdlet: outputobjects: " + inputreader.Count);
                    foreach (PSObject o in inputreader.ReadToEnd())
                    {
                        sb.AppendLine(o.ToString());
                    }
                    Helper.WriteOutput("Cmdlet: errorobjects: " + errorreader.Count);
                    foreach (object o in errorreader.ReadToEnd())
                    {
                        sb.AppendLine(o.ToString());
                    }
                    inputreader.Close();
                    errorreader.Close();
                }
                catch (CmdletInvocationException cidex)
                {
                    Helper.WriteOutput("Cmdlet: CmdletInvocationException " + cidex.Message);
                    outputstring = cidex.Message;
                    // Clearing the session state makes the next GetPipelineOmg open a new runspace
                    // and import the module again. The mutex is released so waiting callers can
                    // continue.
                    currentPipelineOmg = null; currentRunspaceConfigurationOmg = null;
                    mxOmg.ReleaseMutex();
                    return false;
                }
                catch (Exception ex)
                {
                    Helper.WriteOutput("Cmdlet: Exception " + ex.Message);
                    currentPipelineOmg = null; currentRunspaceConfigurationOmg = null;
                    runCommand = null;
                    outputstring = ex.Message;
                    mxOmg.ReleaseMutex();
                    return false;
                }
                runCommand = null;
            }
            // Released only after the using block has disposed the pipeline.
            mxOmg.ReleaseMutex();
    
            outputstring = sb.ToString();
            Helper.WriteOutput("Cmdlet: Result=" + outputstring);
            return true;
        }

        public static Dictionary<string, object> AnalyzeCmdletOutput(object cmdletreturnobject, out string outputstring)
        {
            outputstring = null;

            return null;
        }

        /// <summary>
        /// 1) create pipeline
        /// 2) import module BrareMex
        /// 3) run array of commands
        /// </summary>
        public static bool RunCmdlet(string[] arg_sCmdLets, out string outputstring, out List<object> outputobjects)
        {
            outputobjects = null;
            if (arg_sCmdLets == null || arg_sCmdLets.Length == 0)
            {
                outputstring = "Cmdlet must not be empty";
                return false;
            }
            StringBuilder sb = new StringBuilder();
            try
            {
                Helper.WriteOutput("Cmdlet: new runspace");
                // Each call opens its own default runspace and disposes it at the end. Nothing is
                // shared with the single-command path, and no mutex is taken.
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    Helper.WriteOutput("Cmdlet: new Pipeline");
                    using (Pipeline pipelineallcmdlets = runspace.CreatePipeline())
                    {
                        Helper.WriteOutput("Cmdlet: AddScript to Pipeline $ConfirmPreference=\"None\"");
                        // Scripts are added in this order: $ConfirmPreference set to None,
                        // BrareMex imported, the caller's scripts, then $ConfirmPreference set to
                        // High. All run in one pipeline through a single Invoke.
                        pipelineallcmdlets.Commands.AddScript(@"$ConfirmPreference=""None""");
                        Helper.WriteOutput("Cmdlet: AddScript to Pipeline Import-Module -Name BrareMex");
                        pipelineallcmdlets.Commands.AddScript("Import-Module -Name BrareMex");
                        foreach (string sCmdlet in arg_sCmdLets)
                        {
                            Helper.WriteOutput("Cmdlet: AddScript to Pipeline " + sCmdlet);
                            pipelineallcmdlets.Commands.AddScript(sCmdlet);
                        }
                        Helper.WriteOutput("Cmdlet: AddScript to Pipeline $ConfirmPreference=\"High\"");
                        pipelineallcmdlets.Commands.AddScript(@"$ConfirmPreference=""High""");

            
                        PipelineReader<PSObject> inputreader = pipelineallcmdlets.Output;
                        PipelineReader<object> errorreader = pipelineallcmdlets.Error;
                        Helper.WriteOutput("Cmdlet: Invoke Pipeline");
                        // Results come first, then error records, then any items left in the
                        // output reader. Each is added both to outputobjects and as a line of
                        // outputstring. Here error records come before the reader output, unlike
                        // in the single-command overload.
                        Collection<PSObject> returnobject = pipelineallcmdlets.Invoke();
                        outputobjects = new List<object>();

                        Helper.WriteOutput("Cmdlet: returnobjects: " + returnobject.Count);
                        foreach (PSObject o in returnobject)
                        {
                            outputobjects.Add(o);
                            sb.AppendLine(o.ToString());
                        }
                        Helper.WriteOutput("Cmdlet: errorobjects: " + errorreader.Count);
                        foreach (object o in errorreader.ReadToEnd())
                        {
                            outputobjects.Add(o);
                            sb.AppendLine(o.ToString());
                        }
                        Helper.WriteOutput("Cmdlet: outputobjects: " + inputreader.Count);
                        foreach (PSObject o in inputreader.ReadToEnd())
                        {
                            outputobjects.Add(o);
                            sb.AppendLine(o.ToString());
                        }
                        inputreader.Close();
                        errorreader.Close();
                    }
                }
            }
            catch (CmdletInvocationException cidex)
            {
                Helper.WriteOutput("Cmdlet: CmdletInvocationException " + cidex.Message);
                // On either failure, outputobjects stays null and outputstring holds the exception
                // message.
                outputstring = cidex.Message;
                return false;
            }
            catch (Exception ex)
            {
                Helper.WriteOutput("Cmdlet: Exception " + ex.Message);
                outputstring = ex.Message;
                return false;
            }

            outputstring = sb.ToString();
            Helper.WriteOutput("Cmdlet: Result= " + outputstring);
            return true;
        }
    }
}
