/*
 * Deletes /tmp/dialtest.done first, then writes a /tmp/dialtest file with null content, and writes
 * an empty string.
 */
using System;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsDiagnostic.Test, "OmInboundCall")]
  public class TestOmInboundCall : OmgCmdlet
  {
    public override void Run( )
    {
      try
      {
        // Deleting the done file first means no marker from an earlier test is left beside the new
        // dialtest file.
        omg.ScpDeleteFile("/tmp/", "dialtest.done");
        omg.ScpWriteTextFile("/tmp/", "dialtest", null);
      }
      catch (Exception ex)
      {
        throw ex;
      }

      WriteObject("");
    }
  }
}
