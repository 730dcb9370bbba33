/*
 * Get-OmgCmdletVersion writes the FileVersion of a new TalvoBex.CmdletInfo, the same value
 * Get-OmgCmdletFileVersion writes.
 */
using System.Management.Automation;

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmgCmdletVersion")]
    public class CmdletVersion : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo().FileVersion);
        }
    }
}
