/*
 * Deletes /tmp/dialtest and /tmp/dialtest.done on the box over SCP, then writes "stopped".
 */
using System;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsLifecycle.Stop, "OmInboundCall")]
  public class StopOmInboundCall : OmgCmdlet
  {
    public override void Run( )
    {
      try
      {
        omg.ScpDeleteFile("/tmp/", "dialtest");
        omg.ScpDeleteFile("/tmp/", "dialtest.done");
      }
      catch (Exception ex)
      {
        throw ex;
      }

      WriteObject("stopped");
    }
  }
}
