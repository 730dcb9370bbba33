/*
 * Reads the SerialCode tag from the box's license files. Exactly one line is written as a string,
 * any other count as a string array (empty when there are no lines), and a null result as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmLicenseSerialCode")]
  public class GetOmLicenseSerialCode : OmgGetCmdlet
  {
    /// <summary>
    /// Default license directory on the box; Path overrides it.
    /// </summary>
    private string _Path = "/data/";

    [Parameter(Position = 1, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to the license directory")]
    [ValidateNotNullOrEmpty]
    public string Path
    {
      get { return _Path; }
      set { _Path = value; }
    }

    private string _File = "";

    [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Search string of the license file")]
    [ValidateNotNullOrEmpty]
    public string File
    {
      get { return _File; }
      set { _File = value; }
    }

    public override void Run( )
    {
      // With these fixed codes, this matches Get-OmLicenseTag called with TagName SerialCode and
      // all its defaults.
      List<string> result = omg.LicInfo("-1", "-1", Path, File, "string", "0", "SerialCode");
      try
      {
        if (result != null)
        {
          string[] retval = result.ToArray();
          if (retval.Length == 1)
            WriteObject(retval[0]);
          else
            WriteObject(retval);
        }
        else
          WriteObject(null);
      }
      catch (Exception)
      {
        WriteObject(result.ToArray());
      }
    }
  }
}
