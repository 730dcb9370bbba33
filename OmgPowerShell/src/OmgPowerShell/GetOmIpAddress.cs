/*
 * Writes the IP address held by the inherited omg object.
 */
using System;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmIpAddress")]
  public class GetOmIpAddress : OmgGetCmdlet
  {
    public override void Run( )
    {
      String ipAddress = omg.OmgIpAddress;
      WriteObject(ipAddress);
    }
  }
}
