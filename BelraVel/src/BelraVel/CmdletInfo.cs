/*
 * Exposes a TalvoBex.CmdletInfo object and some of its properties to PowerShell as Get- cmdlets.
 * Each cmdlet writes one value to the pipeline for every input record.
 */
using System.IO;
using System.Management.Automation;

namespace BelraVel
{
    /// <summary>
    /// These cmdlets derive from PSCmdlet rather than OmCmdlet, so their exceptions skip the debug
    /// dump. Each call builds a fresh TalvoBex.CmdletInfo.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmCmdletInfo")]
    public class CmdletInfo : PSCmdlet
    {
        /// <summary>
        /// ProcessRecord runs once per pipeline input, so piping three objects in writes three
        /// separate CmdletInfo instances.
        /// </summary>
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo());
        }
    }
    [Cmdlet(VerbsCommon.Get,"OmCmdletPath")]
    public class CmdletPath : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            // Writes only the Path string, not the whole object.
            WriteObject(new TalvoBex.CmdletInfo().Path);
        }
    }
    [Cmdlet(VerbsCommon.Get, "OmCmdletVersion")]
    public class CmdletVersion : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo().FileVersion);
        }
    }
    [Cmdlet(VerbsCommon.Get, "OmCmdletFileVersion")]
    public class CmdletFileVersion : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(new TalvoBex.CmdletInfo().FileVersion);
        }
    }
    [Cmdlet(VerbsCommon.Get, "OmCmdletAssemblyVersion")]
    public class CmdletAssemblyVersion : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            // Writes AssemblyVersion. The two cmdlets above both write FileVersion.
            WriteObject(new TalvoBex.CmdletInfo().AssemblyVersion);
        }
    }
}
