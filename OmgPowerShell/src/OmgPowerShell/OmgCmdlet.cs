/*
 * Base for the gateway cmdlets. It resolves connection settings from parameters or session
 * variables, opens or reuses a single process-wide Omg connection in BeginProcessing, and runs the
 * subclass's Run once per pipeline record. The connection is kept in the static Omg.g_omg. A later
 * cmdlet reuses it when identity, credentials, prompt and timeout all match and the instance has
 * no ZMQ keys; otherwise the old instance is disposed and rebuilt. Exceptions from Run are dumped
 * to the debug stream before being rethrown.
 */
#region

using System;
using System.Management.Automation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using ZendaBex;

#endregion

namespace OmgPowerShell
{
    public abstract class OmgCmdlet : PSCmdlet
    {
        /// <summary>
        /// Backing values for the optional settings. When one is null or empty, its getter falls
        /// back to a session variable such as $OmgUserName.
        /// </summary>
        private string _Identity, _UserName, _UserPassword, _UserKeyFile, _ShellPrompt;

        /// <summary>
        /// Starts at 5000, so $OmgTimeout is read only when Timeout is explicitly set to 0.
        /// </summary>
        private uint _Timeout = 5000;

        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Serial number, IP address of BrareMex Gate or keyword 'local' for SBA gateway.")]
        [ValidateNotNullOrEmpty]
        public string Identity
        {
            get { return _Identity; }
            set { _Identity = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Username to use for login at BrareMex Gate (optional, defaults to values from registry or factory defaults)")]
        [ValidateNotNullOrEmpty]
        public virtual string UserName
        {
            get
            {
                // The variable is read on every access rather than cached, so a later change to
                // $OmgUserName is seen. A non-string value gives null through the as cast.
                if (String.IsNullOrEmpty(_UserName))
                {
                    return GetVariableValue("OmgUserName") as string;
                }

                return _UserName;
            }
            set { _UserName = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "User password to use for login at BrareMex Gate (optional, defaults to values from registry or factory defaults)")]
        [ValidateNotNullOrEmpty]
        public virtual string UserPassword
        {
            get
            {
                if (String.IsNullOrEmpty(_UserPassword))
                {
                    return GetVariableValue("OmgUserPassword") as string;
                }

                return _UserPassword;
            }
            set { _UserPassword = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Path to SSH Private Keyfile of the User to use for login at BrareMex Gate (optional, defaults to values from registry or factory defaults)")]
        [ValidateNotNullOrEmpty]
        public virtual string UserKeyFile
        {
            get
            {
                if (String.IsNullOrEmpty(_UserKeyFile))
                {
                    return GetVariableValue("OmgUserKeyFile") as string;
                }

                return _UserKeyFile;
            }
            set { _UserKeyFile = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Prompt character at BrareMex Gate Shell (optional, defaults to values from registry or factory defaults)")]
        [ValidateNotNullOrEmpty]
        public string ShellPrompt
        {
            get
            {
                if (String.IsNullOrEmpty(_ShellPrompt))
                {
                    return GetVariableValue("OmgShellPrompt") as string;
                }

                return _ShellPrompt;
            }
            set { _ShellPrompt = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Time to wait (in msec) for an established connection to OMG or time to wait to get an UDP answer (default=5000)")]
        [ValidateNotNullOrEmpty]
        public uint Timeout
        {
            get
            {
                return _Timeout == 0 ? (uint) GetVariableValue("OmgTimeout") : _Timeout;
            }
            set { _Timeout = value; }
        }

        /// <summary>
        /// Implemented by each cmdlet. ProcessRecord calls it once per pipeline record, after
        /// BeginProcessing has set omg.
        /// </summary>
        public abstract void Run();

        protected Omg omg { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            WriteDebug("Identity:" + Identity);
            // The broadcast address is set before any Omg is built below. It comes from
            // $OmgBroadcastAddress, or from Omg.DefaultBroadcastAddress when that variable is
            // absent.
            Omg.BroadcastAddress = GetVariableValue("OmgBroadcastAddress", Omg.DefaultBroadcastAddress) as string;

            if (Omg.g_omg != null)
            {
                // Reuse needs every setting to match, no ZMQ key on the cached instance, and a
                // known IP address. Because of the ZMQ condition, an instance built with keys by
                // OmgGetCmdlet is not reused here.
                if (Omg.g_omg.m_sIdentity == Identity && Omg.g_omg.UserName == UserName &&
                    Omg.g_omg.UserPassword == UserPassword && Omg.g_omg.UserKeyFile == UserKeyFile &&
                    Omg.g_omg.ShellPrompt == ShellPrompt && Omg.g_omg.Timeout == Timeout &&
                    Omg.g_omg.ZmqOmgPublicKey == null && Omg.g_omg.ZmqUserPrivateKey == null &&
                    Omg.g_omg.ZmqUserPublicKey == null && !String.IsNullOrEmpty(Omg.g_omg.OmgIpAddress))
                {
                    omg = Omg.g_omg;
                    // This class works over SSH, both for a reused connection and, through the
                    // last constructor argument, for a new one.
                    omg.PreferSSH = true;
                    return;
                }

                // A cached connection that does not match is disposed before a new one replaces
                // it, so only one shared instance is kept.
                Omg.g_omg.Dispose();
                Omg.g_omg = null;
            }

            // The static UDP client is reset here, again in the catch below, and again in
            // EndProcessing, so each invocation starts without one.
            if (Omg.g_udpClient != null)
            {
                Omg.g_udpClient.Close();
                Omg.g_udpClient = null;
            }

            try
            {
                // The new connection is stored both in the static cache and in omg. The three
                // nulls fill the ZMQ key slots, in the same parameter order that OmgGetCmdlet
                // passes real keys.
                Omg.g_omg = omg = new Omg(Identity, UserName, UserPassword, UserKeyFile, ShellPrompt, Timeout, null,
                    null, null, true);

                //write some debugging info to powershell command line
                WriteDebug("omg.OmgIpAddress:" + omg.OmgIpAddress);
                WriteDebug("omg.OmgSerialNumber:" + omg.OmgSerialNumber);
                WriteDebug("omg.OmgFound:" + omg.OmgFound.ToString());
                // A non-fatal error text from construction is shown as a warning, and processing
                // continues.
                if (!String.IsNullOrEmpty(omg.ErrorString))
                {
                    WriteWarning(omg.ErrorString);
                }

                // Until the box itself has answered (other boxes may have), it waits up to
                // Timeout for its address before giving up.
                if (!omg.OmgFound)
                {
                    if (!omg.Wait5secsForIpAddress(omg.Timeout))
                    {
                        //in this case raise termination error
                        omg.Close();
                        // This is caught just below and raised there as the terminating error,
                        // so Run never goes on with the closed instance.
                        throw new Exception("no connection to gateway");
                    }
                }
            }
            catch (Exception e)
            {
                if (Omg.g_udpClient != null)
                {
                    Omg.g_udpClient.Close();
                    Omg.g_udpClient = null;
                }

                // Besides the wait timeout, exceptions from the Omg constructor also land here.
                // They are reported as a ConnectionError record targeted at Identity.
                ThrowTerminatingError(new ErrorRecord(e, "NoConnection", ErrorCategory.ConnectionError, Identity));
            }
        }

        /// <summary>
        /// Only the UDP client is released here. The shared Omg stays open in Omg.g_omg for the
        /// next cmdlet.
        /// </summary>
        protected override void EndProcessing()
        {
            if (Omg.g_udpClient != null)
            {
                Omg.g_udpClient.Close();
                Omg.g_udpClient = null;
            }

            base.EndProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // Errors from Run are logged through Object2String and then rethrown, so they still
            // surface as the cmdlet's failure.
            try
            {
                //perform the run
                Run();
            }
            catch (Exception e)
            {
                //write exception details to the debug stream
                WriteDebug(Object2String(e, typeof(Exception), 2, 2));
                //rethrow
                throw e;
            }
        }

        /// <summary>
        /// Builds a readable dump of obj. The first line is obj's ToString, followed by one line
        /// per public property of objType, indented by two spaces per indentLevel (level 2 gives 4
        /// spaces). Arrays and generic-parameter properties recurse with indentLevel + 1 and
        /// reflectionDepth - 1. ProcessRecord passes a depth of 2, so calls at depths 2, 1 and 0
        /// list properties, and a call at depth -1 returns the depth-exceeded marker.
        /// </summary>
        public static string Object2String(object obj, Type objType, int indentLevel, int reflectionDepth)
        {
            const string message = "<reflection depth exceeded>";
            const char space = ' ';

            if (reflectionDepth < 0)
            {
                return message;
            }

            var sb = new StringBuilder();
            var indentString = new string(space, (indentLevel)*2);

            sb.AppendLine(obj.ToString());

            // objType, not obj's runtime type, selects the properties. For an exception passed as
            // typeof(Exception), only Exception's own properties are listed, not the extra ones of
            // a derived type.
            foreach (var prop in objType.GetProperties())
            {
                try
                {
                    if (prop.PropertyType.IsArray)
                    {
                        //treat arrays seperately
                        try
                        {
                            sb.AppendLine(String.Format("{0}{1}[]: ", indentString, prop.Name));
                            // A failure while listing an array, such as a null array value, is
                            // swallowed by the inner catch. It ends only that array's listing, and
                            // the other properties are still listed.
                            foreach (var val in (Array) prop.GetValue(obj, null))
                                sb.AppendLine(Object2String(val, prop.PropertyType.GetElementType(), indentLevel + 1,
                                    reflectionDepth - 1));
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        //not array - just display
                        if (prop.PropertyType.IsEnum)
                        {
                            // enum
                            sb.AppendLine(String.Format("{0}{1}: {2}", indentString, prop.Name, prop.GetValue(obj, null)));
                        }
                        else if (prop.PropertyType.IsValueType)
                        {
                            // value type (except enums)
                            sb.AppendLine(String.Format("{0}{1}: {2}", indentString, prop.Name, prop.GetValue(obj, null)));
                        }
                        else if (prop.PropertyType.IsGenericParameter)
                        {
                            // generic type
                            sb.Append(String.Format("{0}{1}: ", indentString, prop.Name));
                            // Only properties whose declared type is a generic parameter recurse.
                            // Other reference types are printed through their ToString in
                            // String.Format.
                            sb.AppendLine(Object2String(prop.GetValue(obj, null), prop.PropertyType, indentLevel + 1,
                                reflectionDepth - 1));
                        }
                        else
                        {
                            // reference type
                            sb.AppendLine(String.Format("{0}{1}: {2}", indentString, prop.Name, prop.GetValue(obj, null)));
                        }
                    }
                }
                catch
                {
                }
            }
            return sb.ToString();
        }
    }
}
