/*
 * Restarts, reboots or powers off the unit, choosing the mode from switches in a fixed priority:
 * PowerOff first, then Quick, then a plain reboot when Wait is absent, and finally a reboot that
 * waits and reconnects. The first three modes write the lines returned by the unit's command. The
 * Wait mode writes a single status string instead. In the Wait mode the old connection is closed,
 * and a new one replaces both the cmdlet's omg field and the static ZendaBex.Omg.g_omg.
 */
using System.Management.Automation;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using TalvoBex;
using System.Threading;

namespace OmgPowerShell
{
	/// <summary>
	/// Cmdlet Restarts an OmGate-Unit
	/// </summary>
	[CmdletAttribute(VerbsLifecycle.Restart, "OmGate")]	
	public class RestartOmGate : OmgCmdlet
	{
		#region Parameters
		
		/// <summary>
		/// Backing field for the switch; the SwitchParameter setter converts implicitly to bool
		/// here.
		/// </summary>
		private bool _Quick;
		/// <summary>
		/// Quick argument to set
		/// </summary>
		[Parameter(Position = 1, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "If true only processes are restarted.")]
		[ValidateNotNullOrEmpty]
		public SwitchParameter Quick
		{
			get { return _Quick; }
			set { _Quick = value; }
		}

        private bool _Wait;
		/// <summary>
		/// Wait argument to set
		/// </summary>
		[Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Wait til box is back")]
		[ValidateNotNullOrEmpty]
		public SwitchParameter Wait
		{
			get { return _Wait; }
			set { _Wait = value; }
		}

        private bool _PowerOff;
		/// <summary>
		/// PowerOff argument to set
		/// </summary>
		[Parameter(Position = 3, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Shutdown and turn off")]
		[ValidateNotNullOrEmpty]
		public SwitchParameter PowerOff
		{
			get { return _PowerOff; }
			set { _PowerOff = value; }
		}

		#endregion

		/// <summary>
		/// Restart an OmGate
		/// </summary>
		public override void Run()
		{
            // PowerOff takes precedence: when it is set, Quick and Wait are ignored.
            if ((bool)PowerOff)
            {
                List<string> sc = omg.Poweroff();
                WriteObject(sc.ToArray());
                return;
            }

            if ((bool)Quick)
            {
                List<string> scl = omg.Restart();
                // Group 1 takes a leading run of word characters, whitespace and colons, and group
                // 2 the status keyword, which must be followed by at least one more character. For
                // example, "Stopping sip: [ OK ]" becomes "Stopping sip:  OK", with two spaces
                // because group 1 keeps its trailing space. Lines without a match stay unchanged.
                Regex rx = new Regex(@"([\w\s\:]+).+((OK)|(INFO)|(FAILED)|(WARN)).+");
                for (int i = 0; i < scl.Count; i++)
                {
                    string ln = scl[i];
                    MatchCollection mc = rx.Matches(ln);
                    if (mc.Count > 0)
                    {
                        if ((mc[0].Groups.Count > 1))
                        {
                            scl[i] = string.Format("{0} {1}", mc[0].Groups[1].Value, mc[0].Groups[2].Value);
                        }
                    }
                }
                WriteObject(scl.ToArray());
                return;
            }

            // Without Wait, the cmdlet reboots and returns at once with the command output.
            if (!((bool)Wait))
            {
                List<string> sc = omg.Reboot();
                WriteObject(sc.ToArray());
                return;
            }

            // get base configuration, must be done prior to reboot
            object var = omg.GetBaseConfiguration();
            string ipaddr;
            string netmask;
            if (var != null && var is NameValueList)
            {
                // NameValueList contains IpAddress and IpMask
                foreach (NameValue nv in var as NameValueList)
                {
                    if (nv.Name == "IpAddress")
                    {
                        ipaddr = nv.Value;
                    }
                    else if (nv.Name == "IpMask")
                    {
                        netmask = nv.Value;
                    }
                }
            }

            // reboot
            WriteVerbose("start reboot");
            // var is reused here, so the configuration read above is no longer held in it after
            // this line.
            var = omg.Reboot();
            WriteVerbose("start waiting");
            // A fixed 20-second pause before the first reconnection attempt.
            System.Threading.Thread.Sleep(20000);

            // disconnect and reconnect
            omg.Close();
            // The new connection reuses the cmdlet's identity, credentials, prompt and timeout. It
            // is stored in both places so that code reading either one sees the new session.
            ZendaBex.Omg.g_omg = omg = new ZendaBex.Omg(Identity, UserName, UserPassword, UserKeyFile, ShellPrompt, Timeout, null, null, null, true);

            // Tries up to 30 times, leaving the loop on the first success and logging "waiting"
            // after each failed attempt.
            for (int i = 0; i < 30; ++i)
            {
                if (omg.Wait5secsForIpAddress(omg.Timeout))
                {
                    break;
                }
                WriteVerbose("waiting");
            }
            // The outcome is decided by this extra call, not by the loop, so a success inside the
            // loop still needs this check to succeed as well.
            if (!(omg.Wait5secsForIpAddress(omg.Timeout)))
            {
                WriteWarning("Waiting exceeded. Could not reconnect to OMG.");
                var = "reconnect to OMG failed";
            }
            else
            {
                var = "reconnected to OMG";
            }

            // Writes a plain status string, not the reboot output.
            WriteObject(var);
		}		
	}
}
