/*
 * Reads one environment variable from the box and writes it as a NameValue that pairs the
 * requested name with the returned value.
 */
using System.Management.Automation;
using TalvoBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmEnvironmentVariable")]
  public class GetOmEnvironmentVariable : OmgGetCmdlet
  {
    private string _EnvVar = null;

    [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,
        HelpMessage = "Name of environment variable")]
    [ValidateNotNullOrEmpty]
    public string Variable
    {
      get { return _EnvVar; }
      set { _EnvVar = value; }
    }

    public override void Run( )
    {
      // Keeping the requested name beside the value means piped results still show which variable
      // each value came from.
      NameValue nv = new NameValue(Variable, omg.GetEnv(Variable));
      WriteObject(nv);
    }
  }
}
