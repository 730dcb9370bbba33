/*
 * Get-OmgCmdletFileVersion writes the FileVersion value of a new TalvoBex.CmdletInfo to the
 * pipeline.
 */
using System.Management.Automation;

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmgCmdletFileVersion")]
    public class CmdletFileVersion : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo().FileVersion);
        }
    }
}
