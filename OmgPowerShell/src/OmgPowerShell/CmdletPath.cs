using System.Management.Automation;

namespace OmgPowerShell
{
    /// <summary>
    /// Writes only the Path of TalvoBex.CmdletInfo.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmgCmdletPath")]
    public class CmdletPath : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo().Path);
        }
    }
}
