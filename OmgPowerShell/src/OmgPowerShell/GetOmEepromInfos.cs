/*
 * Runs "omgenvironment --dump" on the box through the inherited omg object and writes the output
 * lines as a string array.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmEepromInfos")]
  public class GetOmEepromInfos : OmgGetCmdlet
  {
    public override void Run( )
    {
      List<string> resultList = omg.DoCmd("omgenvironment --dump");
      WriteObject(resultList.ToArray());
    }
  }
}
