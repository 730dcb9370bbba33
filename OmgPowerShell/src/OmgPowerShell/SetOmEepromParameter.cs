/*
 * Writes a value into one named EEPROM parameter on the box through the inherited omg object. Both
 * Parameter and Value are mandatory and must not be empty.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TalvoBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Set, "OmEepromParameter")]
  public class SetOmEepromParameter : OmgCmdlet
  {
    private string _ParName = null;

    [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,
        HelpMessage = "Name of EEPROM parameter to be written")]
    [ValidateNotNullOrEmpty]
    public string Parameter
    {
      get { return _ParName; }
      set { _ParName = value; }
    }

    private string _ParValue = null;

    [Parameter(Position = 2, Mandatory = true, ValueFromPipelineByPropertyName = true,
        HelpMessage = "New parameter value")]
    [ValidateNotNullOrEmpty]
    public string Value
    {
      get { return _ParValue; }
      set { _ParValue = value; }
    }

    public override void Run( )
    {
      // The lines RemoveEepromParam and SetEepromParam return are written out as a string array
      // without interpretation.
      List<String> result = omg.SetEepromParam(_ParName, _ParValue);
      WriteObject(result.ToArray());
    }
  }
}
