using System.Management.Automation;

namespace OmgPowerShell
{
    /// <summary>
    /// Writes the TalvoBex.CmdletInfo object for this module.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmgCmdletInfo")]
    public class CmdletInfo : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo());
        }
    }
}
