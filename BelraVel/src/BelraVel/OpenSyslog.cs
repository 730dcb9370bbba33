/*
 * PowerShell cmdlets that open and close port 514 over TCP and UDP in the firewall, through
 * TalvoBex.Firewall with the "OM" prefix, for a Windows service named omsyslog, matched
 * case-insensitively. Opening adds the rules only if that service exists, then stops and restarts
 * it. Closing deletes the rules whether or not the service exists, then restarts the service if
 * found.
 */
using System;

using System.Management.Automation;
using System.Threading;
using System.ServiceProcess;
using TalvoBex;

namespace BelraVel
{
    [Cmdlet(VerbsCommon.Open, "OmSyslogFirewall")]
    public class OpenOmSyslogFirewall : OmCmdlet
    {
        public override void Run()
        {
            // Written only when no service matches, in which case no rule is added.
            String message = "Syslog service not found, aborting firewall operation";
            var services = ServiceController.GetServices();
            foreach (var service in services)
            {
                // default syslog service name
                if (service.ServiceName.ToLower().CompareTo("omsyslog") == 0)
                {
                    Firewall fw = new Firewall("OM");
                    fw.AddTCPFWRule(514);
                    WriteVerbose("Added TCP 514 Rule");
                    fw.AddUDPFWRule(514);
                    WriteVerbose("Added UDP 514 Rule");
                    message = "TCP and UDP Rules added";
                    WriteObject(message);
                    // restart picks the wait length: 500 polls of 50 ms, about 25 s, after this
                    // cmdlet stopped the service; otherwise a single check.
                    bool restart = false;
                    if (service.Status != ServiceControllerStatus.Stopped
                        && service.Status != ServiceControllerStatus.StopPending
                        && service.CanStop)
                    {
                        service.Stop();
                        WriteVerbose("Stopped Syslog Service");
                        restart = true;
                    }
                    // A service already Stopped is started on the first pass. One already in
                    // StopPending gets one check and, if not yet Stopped, is left unstarted.
                    for (int i = 0; i < ((restart) ? 500 : 1); i++)
                    {
                        service.Refresh();
                        if (service.Status == ServiceControllerStatus.Stopped)
                        {
                            service.Start();
                            WriteVerbose("Started Syslog Service");
                            break;
                        } else {
							Thread.Sleep(50);
						}
                    }
                    // Returns so the not-found message is not written as well.
                    return;
                }
            }
            WriteObject(message);
        }
    }

    [Cmdlet(VerbsCommon.Close, "OmSyslogFirewall")]
    public class CloseOmSyslogFirewall : OmCmdlet
    {
        public override void Run()
        {
            // Rules are removed before the service is looked up, so they are deleted even when no
            // omsyslog service is installed.
            Firewall fw = new Firewall("OM");
            fw.DeleteTCPFWRule(514);
            fw.DeleteUDPFWRule(514);
            var services = ServiceController.GetServices();
            foreach (var service in services)
            {
                // default syslog service name
                if (service.ServiceName.ToLower().CompareTo("omsyslog") == 0)
                {
                    if (service.Status != ServiceControllerStatus.Stopped
                        && service.Status != ServiceControllerStatus.StopPending
                        && service.CanStop)
                    {
                        service.Stop();
                        // Start fails while the service is still stopping.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(25));
                    }
                    service.Start();
                    break;
                }
            }
            // Written whether or not the service was found and restarted.
            WriteObject("TCP and UDP Rules deleted");
        }
    }
}
