/*
 * Defines PowerShell cmdlets that run commands on the omgate through the inherited omg object and
 * write the results to the pipeline. OmgInfoCmdlet adds the RawOutput, RawFormat and LuaFilter
 * parameters, and its Run(string) builds the remote command line, runs it with omg.DoCmd and
 * returns a parsed root XmlNode, the raw output lines, or null. The Get-Om*Info cmdlets call that
 * helper and wrap an XmlNode result in ZendaBex objects, passing any other result through
 * unchanged. The file cmdlets split a remote path at its last '/' for the omg Scp methods, and
 * Import-OmSshKey appends a public key to the remote .ssh/authorized_keys. Every Run here except
 * Invoke-OmCommand's catches exceptions and writes them as output objects.
 */
using System;
using System.IO;
using System.Management.Automation;

namespace OmgPowerShell
{
    //
    // INTERNAL BASE CMDLETS
    //

    public abstract class OmgInfoCmdlet : OmgGetCmdlet
    {
        /// <summary>
        /// Null means no filter. When set, the text is appended verbatim after the format flag in
        /// both output modes, so LuaFilter 'cpu' turns 'omgsysteminfo' into 'omgsysteminfo --xml
        /// cpu'.
        /// </summary>
        private string _LuaFilter = null;
        /// <summary>
        /// Any value other than json, txt or lua falls back to the XML flag in Run(string), so
        /// 'yaml' behaves like 'xml'.
        /// </summary>
        private string _RawFormat = "xml";
        /// <summary>
        /// False selects parsed objects built from XML. True returns the command's lines as a
        /// string array in the format chosen by RawFormat.
        /// </summary>
        private bool _RawOutput = false;

        [Parameter(Mandatory=false, ValueFromPipelineByPropertyName=true, HelpMessage="Specifies how the returned string is formated (default xml) if RawOutput is set to TRUE (available: xml, json, txt, lua)")]
        [ValidateNotNullOrEmpty]
        public string RawFormat
        {
            get { return _RawFormat; }
            set { _RawFormat = value; }
        }

        [Parameter(Mandatory=false, ValueFromPipelineByPropertyName=true, HelpMessage="If set to TRUE (default=FALSE) specifies that the Raw command output is returned")]
        [ValidateNotNullOrEmpty]
        public bool RawOutput
        {
            get { return _RawOutput; }
            set { _RawOutput = value; }
        }

        [Parameter(Mandatory=false, ValueFromPipelineByPropertyName=true, HelpMessage="Regular expression (LUA format) to apply as filter to get only specific elements (only meaningful with RawOutput=TRUE)")]
        [ValidateNotNullOrEmpty]
        public string LuaFilter
        {
            get { return _LuaFilter; }
            set { _LuaFilter = value; }
        }

        /// <summary>
        /// Used by subclasses that do not override Run. It fetches omgsysteminfo and writes
        /// whatever Run(string) returns (XmlNode, string array or null) without wrapping it. Errors
        /// are written as output objects.
        /// </summary>
        public override void Run()
        {
            try
            {
                object ret = this.Run("omgsysteminfo");
                WriteObject(ret);
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }

        /// <summary>
        /// Returns the root XmlNode when structured output parses. It returns the raw lines when the
        /// XML does not parse or the raw form is asked for, and null for empty output.
        /// </summary>
        public object Run(string command)
        {
            // Structured mode always requests XML so the output can be parsed below, and RawFormat
            // is ignored on this path.
            if (!this.RawOutput)
            {
                command += " --xml ";

                if (!string.IsNullOrEmpty(this.LuaFilter))
                {
                    command += this.LuaFilter;
                }

                System.Collections.Generic.List<string> ret = omg.DoCmd(command);

                try
                {
                    // Empty output skips parsing and falls through to the final return null.
                    if (ret.Count > 0)
                    {
                        try
                        {
                            System.Xml.XmlDocument xret = new System.Xml.XmlDocument();
                            // Lines are joined with no separator, so ['<a>', '<b/></a>'] becomes
                            // '<a><b/></a>'. Line breaks inside text content are lost.
                            xret.LoadXml(string.Join("", ret.ToArray()));
                            // The root element is taken whatever its name, so each report
                            // (omgsysteminfo, omgproductinfo, ...) is returned.
                            System.Xml.XmlNode node = xret.DocumentElement;
                            if (node != null)
                            {
                                return node;
                            }
                        }
                        catch (System.Xml.XmlException)
                        {
                            // Output that is not well-formed XML is returned as its raw lines
                            // instead of failing the cmdlet, so callers must check the type of the
                            // result.
                            return ret.ToArray();
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                // Maps RawFormat to the command flag: json to --json, txt to --dot, lua to --lua,
                // and anything else to --xml. Matching is case-sensitive, so 'JSON' also ends up
                // as --xml.
                switch (this.RawFormat)
                {
                    case "json":
                        command += " --json ";
                        break;
                    case "txt":
                        command += " --dot ";
                        break;
                    case "lua":
                        command += " --lua ";
                        break;
                    default:
                    case "xml":
                        command += " --xml ";
                        break;
                }

                if (!string.IsNullOrEmpty(this.LuaFilter))
                {
                    command += this.LuaFilter;
                }

                System.Collections.Generic.List<string> ret = omg.DoCmd(command);
                try
                {
                    if (ret.Count > 0)
                    {
                        // Raw mode never parses; the lines are returned as they are.
                        return ret.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Reached for empty output in either mode, and when a parsed document has no root
            // element.
            return null;
        }
    }

    //
    // CMDLETS
    //

    [Cmdlet(VerbsLifecycle.Invoke, "OmCommand")]
    public class InvokeOmCommand : OmgGetCmdlet
    {
        private string _Command;
        [Parameter(Position = 2, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Command to execute")]
        [ValidateNotNullOrEmpty]
        public string Command
        {
            get { return _Command; }
            set { _Command = value; }
        }

        /// <summary>
        /// Sends Command to omg.DoCmd exactly as typed, with no format flags, and writes all output
        /// lines as one string array. There is no catch here, so an exception leaves this method.
        /// </summary>
        public override void Run()
        {
            System.Collections.Generic.List<string> ret = omg.DoCmd(Command);
            WriteObject(ret.ToArray());
        }
    }

    [Cmdlet(VerbsCommunications.Read, "OmFile")]
    public class ReadOmFile : OmgCmdlet
    {
        private string _RemoteFile;
        private string _LocalFile;

        [Parameter(Position = 2, Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Path of file (on omgate) to download")]
        [ValidateNotNullOrEmpty]
        public string RemoteFile
        {
            get { return _RemoteFile; }
            set { _RemoteFile = value; }
        }

        [Parameter(Position = 3, Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Path to file (on local computer) to download file to")]
        [ValidateNotNullOrEmpty]
        public string LocalFile
        {
            get { return _LocalFile; }
            set { _LocalFile = value; }
        }

        /// <summary>
        /// Downloads RemoteFile from the omgate into LocalFile and reports the outcome as the text
        /// 'Success' or 'Failed', not as an error, so scripts must compare the output string.
        /// </summary>
        public override void Run()
        {
            try
            {
                // Splits at the last '/'. '/var/log/app.log' gives directory '/var/log' and name
                // 'app.log', and '/x' gives an empty directory. With no '/', LastIndexOf returns
                // -1, Substring(0, -1) throws, and the catch below writes that exception.
                string rdir = RemoteFile.Substring(0, RemoteFile.LastIndexOf("/"));
                string rfile = RemoteFile.Substring(RemoteFile.LastIndexOf("/") + 1);

                if (omg.ScpDownloadFile(rdir, rfile, LocalFile, true))
                {
                    WriteObject("Success");
                }
                else
                {
                    WriteObject("Failed");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from the path split, are written to the pipeline as
                // objects rather than rethrown.
                WriteObject(ex);
            }
        }
    }

    [Cmdlet(VerbsCommunications.Write, "OmFile")]
    public class WriteOmFile : OmgCmdlet
    {
        private string _LocalFile;
        private string _RemoteFile;

        [Parameter(Position = 2, Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Path to file (on local computer) to upload to omgate")]
        [ValidateNotNullOrEmpty]
        public string LocalFile
        {
            get { return _LocalFile; }
            set { _LocalFile = value; }
        }

        [Parameter(Position = 3, Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Path of file (on omgate) to upload to")]
        [ValidateNotNullOrEmpty]
        public string RemoteFile
        {
            get { return _RemoteFile; }
            set { _RemoteFile = value; }
        }

        public override void Run()
        {
            try
            {
                // Same split at the last '/' as Read-OmFile; the upload target is rdir plus rfile.
                string rdir = RemoteFile.Substring(0, RemoteFile.LastIndexOf("/"));
                string rfile = RemoteFile.Substring(RemoteFile.LastIndexOf("/") + 1);

                if (omg.ScpUploadFile(rdir, rfile, LocalFile))
                {
                    WriteObject("Success");
                }
                else
                {
                    WriteObject("Failed");
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }
    }

    [Cmdlet(VerbsCommon.Remove, "OmFile")]
    public class RemoveOmFile : OmgCmdlet
    {
        private string _RemoteFile;

        [Parameter(Position = 2, Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Path of file (on omgate) to remove")]
        [ValidateNotNullOrEmpty]
        public string RemoteFile
        {
            get { return _RemoteFile; }
            set { _RemoteFile = value; }
        }

        public override void Run()
        {
            try
            {
                // Same split again: '/tmp/a' removes 'a' from '/tmp'.
                string rdir = RemoteFile.Substring(0, RemoteFile.LastIndexOf("/"));
                string rfile = RemoteFile.Substring(RemoteFile.LastIndexOf("/") + 1);

                if (omg.ScpDeleteFile(rdir, rfile))
                {
                    WriteObject("Success");
                }
                else
                {
                    WriteObject("Failed");
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }
    }

    [Cmdlet(VerbsData.Import, "OmSshKey")]
    public class ImportOmSshKey : OmgCmdlet
    {
        private string _KeyFile;

        [Parameter(Position = 2, Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Path to file (on local computer) that contains the users public key")]
        [ValidateNotNullOrEmpty]
        public string KeyFile
        {
            get { return _KeyFile; }
            set { _KeyFile = value; }
        }

        /// <summary>
        /// Overridden only to add Mandatory=true, so this cmdlet cannot run without an explicit
        /// user name. The value is still stored by the base class.
        /// </summary>
        [Parameter(Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="Username to use for login at BrareMex Gate")]
        [ValidateNotNullOrEmpty]
        public override string UserName
        {
            get
            {
                return base.UserName;
            }
            set
            {
                base.UserName = value;
            }
        }

        /// <summary>
        /// Made mandatory in the same way as UserName, with storage left to the base class.
        /// </summary>
        [Parameter(Mandatory=true, ValueFromPipelineByPropertyName=true, HelpMessage="User password to use for login at BrareMex Gate")]
        [ValidateNotNullOrEmpty]
        public override string UserPassword
        {
            get
            {
                return base.UserPassword;
            }
            set
            {
                base.UserPassword = value;
            }
        }

        /// <summary>
        /// Reduces KeyFile to its base64 key blob and reads the key type from the blob. It then
        /// downloads .ssh/authorized_keys into a temp file, appends 'type blob
        /// OmgPowerShellCmdlets' and uploads the file back.
        /// </summary>
        public override void Run()
        {
            // Created before the try so the finally block can delete it on every path.
            string rawkeyfile = TalvoBex.SafeFileStream.GetTempFile("omg");
            try
            {
                string publickey = "";
                string[] filecontent = File.ReadAllLines(KeyFile);
                // The file is read twice: once as lines for parsing and once as whole text for
                // this marker test.
                if (File.ReadAllText(KeyFile).Contains("Public-Lines:"))
                {
                    // looks like we got a RFC4716
                    for (int idx = 0; idx < filecontent.Length; idx++)
                    {
                        if (filecontent[idx].Contains("Public-Lines:"))
                        {
                            int len = 0;
                            // Takes the count after the first ':', so 'Public-Lines: 6' gives 6. A
                            // non-numeric count stops the scan with publickey still empty, which
                            // triggers the fallback below.
                            if (!int.TryParse(filecontent[idx].Substring(filecontent[idx].IndexOf(":") + 1).Trim(), out len))
                            {
                                break;
                            }
                            idx++;
                            for (int i = idx; i < filecontent.Length; i++)
                            {
                                if (i >= (idx + len))
                                {
                                    break;
                                }
                                else
                                {
                                    publickey += filecontent[i].Trim();
                                }
                            }
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(publickey))
                    {
                        // try multiple same line parts that are no comment and not empty
                        foreach (string key in filecontent)
                        {
                            // Keeps every line not starting with '-', 'Com' or 'com', so lines
                            // such as '---- BEGIN ...' and 'Comment: ...' are dropped. Blank lines
                            // add nothing after Trim.
                            if (!key.StartsWith("-") && 
                                !key.StartsWith("Com") && 
                                !key.StartsWith("com"))
                            {
                                publickey += key.Trim();
                            }
                        }
                    }
                }
                else
                {
                    // multiple same line parts that are no comment and not empty
                    foreach (string key in filecontent)
                    {
                        // Same filter for files without the marker. A one-line OpenSSH key passes
                        // whole and is cut down to its second field below.
                        if (!key.StartsWith("-") &&
                            !key.StartsWith("Com") &&
                            !key.StartsWith("com"))
                        {
                            publickey += key.Trim();
                        }
                    }
                }

                // A one-line OpenSSH key reads "type key comment": only the key is kept. The key
                // type is the first length-prefixed string inside the key itself.
                string[] keyparts = publickey.Split(' ');
                if (keyparts.Length > 1)
                {
                    publickey = keyparts[1];
                }
                // Invalid base64 throws FormatException, which the catch writes out, and nothing
                // is uploaded.
                byte[] keyblob = Convert.FromBase64String(publickey);
                // The blob starts with a four-byte big-endian length followed by that many ASCII
                // bytes of key type. A blob beginning 00 00 00 07 yields the next seven
                // characters, for example 'ssh-rsa'.
                string keytype = System.Text.Encoding.ASCII.GetString(keyblob, 4, (keyblob[0] << 24) | (keyblob[1] << 16) | (keyblob[2] << 8) | keyblob[3]);

                // A successful download means the file exists, so the new entry is appended to its
                // current contents and the whole file is uploaded back.
                if (omg.ScpDownloadFile(".ssh/", "authorized_keys", rawkeyfile, false))
                {
                    // The leading newline keeps the new entry off the last line of the existing
                    // file.
                    File.AppendAllText(rawkeyfile, "\n" + keytype + " " + publickey + " OmgPowerShellCmdlets\n");
                    if (omg.ScpUploadFile(".ssh/", "authorized_keys", rawkeyfile))
                    {
                        WriteObject("Success");
                    }
                    else
                    {
                        WriteObject("Failed");
                    }
                }
                else if (omg.ScpGetFileSize(".ssh/", "authorized_keys") < 0)
                {
                    // When there is no authorized_keys yet, the uploaded file holds only this one
                    // key; one that exists but cannot be read is left as it is.
                    File.AppendAllText(rawkeyfile, keytype + " " + publickey + " OmgPowerShellCmdlets\n");
                    if (omg.ScpUploadFile(".ssh/", "authorized_keys", rawkeyfile))
                    {
                        WriteObject("Success");
                    }
                    else
                    {
                        WriteObject("Failed");
                    }
                }
                else
                {
                    WriteObject("Failed");
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
            finally
            {
                // The emptiness check keeps File.Exists and File.Delete away from a missing path;
                // deletion runs whatever the outcome above.
                if (!string.IsNullOrEmpty(rawkeyfile) && File.Exists(rawkeyfile))
                {
                    File.Delete(rawkeyfile);
                }
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "OmSystemInfo")]
    public class GetOmSystemInfo : OmgInfoCmdlet
    {
        /// <summary>
        /// Wraps a parsed XML root in a single ZendaBex.SystemInfo. In raw mode, or when the output
        /// is not XML, the lines (or null) are written unchanged.
        /// </summary>
        public override void Run()
        {
            object ret = null;
            try
            {
                ret = this.Run("omgsysteminfo");
                if (ret is System.Xml.XmlNode)
                {
                    ZendaBex.SystemInfo sys = new ZendaBex.SystemInfo(ret as System.Xml.XmlNode);
                    WriteObject(sys);
                }
                else
                {
                    WriteObject(ret);
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "OmProductInfo")]
    public class GetOmProductInfo : OmgInfoCmdlet
    {
        public override void Run()
        {
            object ret = null;
            try
            {
                // Run(string) appends its flags after '--all', so the command becomes
                // 'omgproductinfo --all --xml ' plus any LuaFilter.
                ret = this.Run("omgproductinfo --all");
                if (ret is System.Xml.XmlNode)
                {
                    ZendaBex.ProductInfo prod = new ZendaBex.ProductInfo(ret as System.Xml.XmlNode);
                    WriteObject(prod);
                }
                else
                {
                    WriteObject(ret);
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "OmFileSystemInfo")]
    public class GetOmFileSystemInfo : OmgInfoCmdlet
    {
        /// <summary>
        /// Both filters are .NET regular expressions that apply only to parsed output. In raw mode,
        /// or when XML parsing fails, they are ignored.
        /// </summary>
        private string _MountFilter = null;
        private string _FileSystemFilter = null;
        
        [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Apply MountPoint filter, returns only infos where specified MountPoint matches (RawOutput=FALSE only)")]
        [ValidateNotNullOrEmpty]
        public string MountFilter
        {
            get { return _MountFilter; }
            set { _MountFilter = value; }
        }

        [Parameter(Position = 3, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Apply FileSystem filter, returns only infos where specified FileSystem matches (RawOutput=FALSE only)")]
        [ValidateNotNullOrEmpty]
        public string FileSystemFilter
        {
            get { return _FileSystemFilter; }
            set { _FileSystemFilter = value; }
        }

        public override void Run()
        {
            object ret = null;
            try
            {
                ret = this.Run("omgfilesysteminfo");
                if (ret is System.Xml.XmlNode)
                {
                    System.Collections.Generic.List<ZendaBex.FileSystemInfo> fileinfos = new System.Collections.Generic.List<ZendaBex.FileSystemInfo>();

                    // Walks the root's direct children. Only elements whose name contains 'id'
                    // anywhere become FileSystemInfo entries; all other children are skipped.
                    foreach (System.Xml.XmlNode node in ret as System.Xml.XmlNode)
                    {
                        if (node != null && node.Name.Contains("id"))
                        {
                            ZendaBex.FileSystemInfo fileinfo = new ZendaBex.FileSystemInfo(node);

                            // With both filters set, an entry must match both. With one set, only
                            // that field is tested; with neither, every entry is kept. IsMatch
                            // finds a match anywhere, so MountFilter '/' keeps every mount point
                            // containing a slash, while '^/$' matches only the root.
                            if (!string.IsNullOrEmpty(this.MountFilter) && !string.IsNullOrEmpty(this.FileSystemFilter))
                            {
                                // The regexes are rebuilt for every node. An invalid pattern
                                // throws ArgumentException at the first 'id' node, and the catch
                                // writes that exception.
                                System.Text.RegularExpressions.Regex rgmount = new System.Text.RegularExpressions.Regex(this.MountFilter);
                                System.Text.RegularExpressions.Regex rgfile = new System.Text.RegularExpressions.Regex(this.FileSystemFilter);

                                if (rgmount.IsMatch(fileinfo.MountPoint) && rgfile.IsMatch(fileinfo.FileSystem))
                                {
                                    fileinfos.Add(fileinfo);
                                }
                            }
                            else if (!string.IsNullOrEmpty(this.MountFilter))
                            {
                                System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(this.MountFilter);
                                if (rg.IsMatch(fileinfo.MountPoint))
                                {
                                    fileinfos.Add(fileinfo);
                                }
                            }
                            else if (!string.IsNullOrEmpty(this.FileSystemFilter))
                            {
                                System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(this.FileSystemFilter);
                                if (rg.IsMatch(fileinfo.FileSystem))
                                {
                                    fileinfos.Add(fileinfo);
                                }
                            }
                            else
                            {
                                fileinfos.Add(fileinfo);
                            }
                        }
                    }

                    // Written as one array object. It is empty when no child qualifies or none
                    // passes the filters.
                    WriteObject(fileinfos.ToArray());
                }
                else
                {
                    WriteObject(ret);
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }
    }

    [Cmdlet(VerbsCommon.Get, "OmNetworkInfo")]
    public class GetOmNetworkInfo : OmgInfoCmdlet
    {
        public override void Run()
        {
            object ret = null;
            try
            {
                ret = this.Run("omgnetworkinfo");
                if (ret is System.Xml.XmlNode)
                {
                    System.Collections.Generic.List<ZendaBex.NetworkInfo> netinfos = new System.Collections.Generic.List<ZendaBex.NetworkInfo>();

                    // Every child of the root becomes a NetworkInfo, with no name check, and the
                    // result is written as one array.
                    foreach (System.Xml.XmlNode node in ret as System.Xml.XmlNode)
                    {
                        if (node != null)
                        {
                            netinfos.Add(new ZendaBex.NetworkInfo(node));
                        }
                    }

                    WriteObject(netinfos.ToArray());
                }
                else
                {
                    WriteObject(ret);
                }
            }
            catch (Exception ex)
            {
                WriteObject(ex);
            }
        }
    }
}
