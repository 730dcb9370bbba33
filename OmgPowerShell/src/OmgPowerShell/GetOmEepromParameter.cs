/*
 * Reads one EEPROM parameter, named by the mandatory Parameter argument, from the box through the
 * inherited omg object. It writes whatever object GetEepromParam returns, unchanged.
 */
using System;
using System.Management.Automation;
using TalvoBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmEepromParameter")]
  public class GetOmEepromParameter : OmgGetCmdlet
  {
    private string _ParName = null;

    [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,
        HelpMessage = "Name of EEPROM parameter to be read")]
    [ValidateNotNullOrEmpty]
    public string Parameter
    {
      get { return _ParName; }
      set { _ParName = value; }
    }

    public override void Run( )
    {
      // The parameter name is passed on exactly as given; any lookup failure comes from
      // GetEepromParam itself.
      Object o = omg.GetEepromParam(_ParName);
      WriteObject(o);
    }
  }
}
