/*
 * Removes one named EEPROM parameter on the box through the inherited omg object and writes the
 * returned lines.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TalvoBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Remove, "OmEepromParameter")]
  public class RemoveOmEepromParameter : OmgCmdlet
  {
    private string _ParName = null;

    [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,
        HelpMessage = "Name of EEPROM parameter to be removed")]
    [ValidateNotNullOrEmpty]
    public string Parameter
    {
      get { return _ParName; }
      set { _ParName = value; }
    }

    public override void Run( )
    {
      // The returned lines are passed to the pipeline unchanged as a string array; nothing here
      // checks them for success.
      List<String> result = omg.RemoveEepromParam(_ParName);
      WriteObject(result.ToArray());
    }
  }
}
