/*
 * Writes the names from TalvoBex.timezoneinfo.getLinuxTimeZoneNames as one array object, which
 * WriteObject does not enumerate, with failures handled by OmCmdlet.
 */
using System.Linq;
using System.Management.Automation;

namespace BelraVel
{
    [Cmdlet(VerbsCommon.Get, "OmTimeZoneNames")]
    public class GetOmTimeZoneNames : OmCmdlet
    {
        public override void Run()
        {
            WriteObject(TalvoBex.timezoneinfo.getLinuxTimeZoneNames().ToArray());
        }
    }
}
