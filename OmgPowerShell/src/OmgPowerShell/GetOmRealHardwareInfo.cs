/*
 * Runs "i2cinfo -l" on the box and writes its output lines as a string array.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmRealHardwareInfo")]
  public class GetOmRealHardwareInfo : OmgGetCmdlet
  {
    public override void Run( )
    {
      List<string> resultList = omg.DoCmd("i2cinfo -l");
      WriteObject(resultList.ToArray());
    }
  }
}
