/*
 * Runs omgcurvekeygen over SSH, reads the server public key and the client key pair from
 * /data/curvekeys/, and returns all three as name/value pairs. With -Save, each key is also
 * written to a value under HKEY_LOCAL_MACHINE. PreferSSH is set to true for the work and put back
 * to its previous value before the result is written.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TalvoBex;
using foam_cswrapper;
using ZendaBex;

namespace OmgPowerShell
{
    [Cmdlet(VerbsData.Export, "OmZmqKeys")]
    public class ExportOmZmqKeys : OmgCmdlet
    {
        /// <summary>
        /// Null means the switch was not given; the getter treats null and false alike as off.
        /// </summary>
        private bool? _Save = null;
        
        [Parameter(Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "If true writes the keys to the appropriate registry location for future use")]
        [ValidateNotNullOrEmpty]
        public SwitchParameter Save
        {
            get 
            { 
                return new SwitchParameter(_Save == true); 
            }
            set { _Save = value; }
        }    

        public override void Run()
        {
            bool curSshFlag = omg.PreferSSH;
            omg.PreferSSH = true;
            omg.DoCmdSsh("omgcurvekeygen");

            TalvoBex.NameValueList result = new TalvoBex.NameValueList();
            
            // NUL characters are trimmed from both ends of each key. The server public key is
            // returned as ZmqOmgPublicKey, and the client keys as ZmqUserPublicKey and
            // ZmqUserPrivateKey.
            string zmqServerPublicKey = omg.ScpReadTextFile("/data/curvekeys/", "serverPublic", true).Trim(new char[] { '\0' });
            string zmqClientPublicKey = omg.ScpReadTextFile("/data/curvekeys/", "clientPublic", true).Trim(new char[] { '\0' });
            string zmqClientPrivateKey = omg.ScpReadTextFile("/data/curvekeys/", "clientPrivate", true).Trim(new char[] { '\0' });
            result.Add(new TalvoBex.NameValue("ZmqOmgPublicKey", zmqServerPublicKey));
            // Writing under HKEY_LOCAL_MACHINE normally needs administrative rights; a failure
            // throws before PreferSSH is put back.
            if ((bool)Save) Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Priroza\\SBA", "zmqpublickey", zmqServerPublicKey);
            result.Add(new TalvoBex.NameValue("ZmqUserPublicKey", zmqClientPublicKey));
            if ((bool)Save) Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Priroza\\SBA", "zmquserpublickey", zmqClientPublicKey);
            result.Add(new TalvoBex.NameValue("ZmqUserPrivateKey", zmqClientPrivateKey));
            if ((bool)Save) Microsoft.Win32.Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Priroza\\SBA", "zmquserprivatekey", zmqClientPrivateKey);
            
            omg.PreferSSH = curSshFlag;
            WriteObject(result.ToArray());
        }
    }

}
