/*
 * Reads the DateLimit tag from the box's license files and writes it as a DateTime. A single
 * "yyyyMMdd" line is parsed in the invariant culture. An unparsable value or any count other than
 * one line gives DateTime.MaxValue. A null result or an exception gives DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmLicenseDateLimit")]
  public class GetOmLicenseDateLimit : OmgGetCmdlet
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

    /// <summary>
    /// An empty search string is the default when no File is given.
    /// </summary>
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
      // Same fixed codes as GetOmLicenseSerialCode; only the tag name differs.
      List<string> result = omg.LicInfo("-1", "-1", Path, File, "string", "0", "DateLimit");
      try
      {
        if (result != null)
        {
          string[] retval = result.ToArray();
          // Zero lines and several lines both land on MaxValue.
          if (retval.Length == 1)
          {
            DateTime retdate;
            if (DateTime.TryParseExact(retval[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out retdate))
              WriteObject(retdate);
            else
              WriteObject(DateTime.MaxValue);
          }
          else
            WriteObject(DateTime.MaxValue);
        }
        else
          WriteObject(DateTime.MinValue);
      }
      catch (Exception)
      {
        WriteObject(DateTime.MinValue);
      }
    }
  }
}
