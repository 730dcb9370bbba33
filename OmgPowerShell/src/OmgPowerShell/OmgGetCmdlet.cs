/*
 * Extends the base connection setup with ZMQ keys and an SSH preference, each taken from a
 * parameter or a session variable. BeginProcessing first runs the base version, which already
 * opens or reuses an SSH-only connection. It then repeats the reuse test with the ZMQ keys
 * included and rebuilds Omg.g_omg when they differ. Subclasses such as the license cmdlets use omg
 * only after both steps have run.
 */
#region

using System;
using System.Management.Automation;
using OmgPowerShell;
using ZendaBex;

#endregion

namespace OmgPowerShell
{
    public abstract class OmgGetCmdlet : OmgCmdlet
    {
        /// <summary>
        /// Parameter values. An empty one falls back, on each read, to $OmgZmqUserPublicKey,
        /// $OmgZmqUserPrivateKey or $OmgZmqOmgPublicKey.
        /// </summary>
        private string _ZmqUserPublicKey, _ZmqUserPrivateKey, _ZmqOmgPublicKey;

        /// <summary>
        /// Null until first read, so $OmgPreferSSH is fetched once and then cached, unlike the key
        /// fallbacks.
        /// </summary>
        private bool? _PreferSSH;

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Value of the users public key to authenticate the ZMQ communication session")]
        [ValidateNotNullOrEmpty]
        public virtual string ZmqUserPublicKey
        {
            get
            {
                if (String.IsNullOrEmpty(_ZmqUserPublicKey))
                {
                    return GetVariableValue("OmgZmqUserPublicKey") as string;
                }

                return _ZmqUserPublicKey;
            }
            set { _ZmqUserPublicKey = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Value of the users private/secret key to authenticate the ZMQ communication session")]
        [ValidateNotNullOrEmpty]
        public virtual string ZmqUserPrivateKey
        {
            get
            {
                if (String.IsNullOrEmpty(_ZmqUserPrivateKey))
                {
                    return GetVariableValue("OmgZmqUserPrivateKey") as string;
                }

                return _ZmqUserPrivateKey;
            }
            set { _ZmqUserPrivateKey = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "Value of the omg public (server) key to authenticate the ZMQ communication session")]
        [ValidateNotNullOrEmpty]
        public virtual string ZmqOmgPublicKey
        {
            get
            {
                if (String.IsNullOrEmpty(_ZmqOmgPublicKey))
                {
                    return GetVariableValue("OmgZmqOmgPublicKey") as string;
                }

                return _ZmqOmgPublicKey;
            }
            set { _ZmqOmgPublicKey = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage =
                "If true all commands against omg are done via SSH instead of the faster ZMQ communication session.")]
        [ValidateNotNullOrEmpty]
        public SwitchParameter PreferSSH
        {
            get
            {
                if (!_PreferSSH.HasValue)
                {
                    // Gives false when $OmgPreferSSH is not set. Otherwise the cast expects the
                    // variable to hold a bool.
                    _PreferSSH = (bool) GetVariableValue("OmgPreferSSH", false);
                }

                return _PreferSSH == true;
            }
            set { _PreferSSH = value; }
        }

        protected override void BeginProcessing()
        {
            // The base call sets Omg.BroadcastAddress and may already have created or kept an
            // SSH-only instance. When ZMQ keys are set, the check below fails for that instance
            // and it is disposed again.
            base.BeginProcessing();
            WriteDebug("Identity:" + Identity);

            if (Omg.g_omg != null)
            {
                // With no keys set, every ZMQ comparison is null against null. The instance from
                // the base call is then reused, and only PreferSSH is updated.
                if (Omg.g_omg.m_sIdentity == Identity && Omg.g_omg.UserName == UserName &&
                    Omg.g_omg.UserPassword == UserPassword && Omg.g_omg.UserKeyFile == UserKeyFile &&
                    Omg.g_omg.ShellPrompt == ShellPrompt && Omg.g_omg.Timeout == Timeout &&
                    Omg.g_omg.ZmqOmgPublicKey == ZmqOmgPublicKey && Omg.g_omg.ZmqUserPrivateKey == ZmqUserPrivateKey &&
                    Omg.g_omg.ZmqUserPublicKey == ZmqUserPublicKey && !String.IsNullOrEmpty(Omg.g_omg.OmgIpAddress))
                {
                    omg = Omg.g_omg;
                    omg.PreferSSH = PreferSSH;
                    return;
                }

                Omg.g_omg.Dispose();
                Omg.g_omg = null;
            }

            if (Omg.g_udpClient != null)
            {
                Omg.g_udpClient.Close();
                Omg.g_udpClient = null;
            }

            try
            {
                // Unlike the base class, this passes the keys and the PreferSSH switch to the
                // constructor.
                Omg.g_omg = omg = new Omg(Identity, UserName, UserPassword, UserKeyFile, ShellPrompt, Timeout,
                    ZmqUserPublicKey, ZmqUserPrivateKey, ZmqOmgPublicKey, PreferSSH);

                //write some debugging info to powershell command line
                WriteDebug("omg.OmgIpAddress:" + omg.OmgIpAddress);
                WriteDebug("omg.OmgSerialNumber:" + omg.OmgSerialNumber);
                WriteDebug("omg.OmgFound:" + omg.OmgFound.ToString());
                if (!String.IsNullOrEmpty(omg.ErrorString))
                {
                    WriteWarning(omg.ErrorString);
                }

                // When no address has come back yet, the result of the wait decides between
                // continuing and the terminating error below.
                if (!omg.OmgFound)
                {
                    if (!omg.Wait5secsForIpAddress(omg.Timeout))
                    {
                        //in this case raise termination error
                        omg.Close();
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

                // Raised as a terminating ConnectionError, so the subclass's Run is not reached
                // for this invocation.
                ThrowTerminatingError(new ErrorRecord(e, "NoConnection", ErrorCategory.ConnectionError, Identity));
            }
        }
    }
}
