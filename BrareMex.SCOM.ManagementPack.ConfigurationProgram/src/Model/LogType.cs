/*
 * Declares six log categories without explicit values, so they number zero (Config) through five
 * (MonitorScript).
 */
using System.Security.Cryptography;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Host;
using System.Security;
using System.Windows;


namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model
{
    public enum LogType
    {
        Config,
        DiscoveryGate,
        DiscoveryInterface,
        StateGate,
        StateInterface,
        MonitorScript
    }
}
