/*
 * Get-OmgCmdletAssemblyVersion writes the AssemblyVersion value of a new TalvoBex.CmdletInfo to
 * the pipeline.
 */
using System.Management.Automation;

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmgCmdletAssemblyVersion")]
    public class CmdletAssemblyVersion : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo().AssemblyVersion);
        }
    }
}
