/*
 * Reads one named tag from the box's license files with LicInfo and writes its value. Every
 * argument except TagName has a default. With all defaults and TagName "DateLimit" or
 * "SerialCode", the call matches the other two license cmdlets. Only a single returned line is
 * written as a string; every other outcome writes null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmLicenseTag")]
  public class GetOmLicenseTag : OmgGetCmdlet
  {
    private string _TagName = null;

    [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Tag name")]
    [ValidateNotNullOrEmpty]
    public string TagName
    {
      get { return _TagName; }
      set { _TagName = value; }
    }

    /// <summary>
    /// Default passed as LicInfo's sixth argument, matching the "0" the other license cmdlets pass.
    /// </summary>
    private string _TagModuleCode = "0";

    [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Tag moduletag code")]
    [ValidateNotNullOrEmpty]
    public string TagModuleCode
    {
      get { return _TagModuleCode; }
      set { _TagModuleCode = value; }
    }

    /// <summary>
    /// Default type "string"; the help text lists bool, int and string.
    /// </summary>
    private string _TagType = "string";

    [Parameter(Position = 3, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Tag type (bool,int,string)")]
    [ValidateNotNullOrEmpty]
    public string TagType
    {
      get { return _TagType; }
      set { _TagType = value; }
    }

    /// <summary>
    /// Default passed as LicInfo's first argument, like the fixed "-1" in the other license
    /// cmdlets.
    /// </summary>
    private string _ProductCode = "-1";

    [Parameter(Position = 4, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Code of the product")]
    [ValidateNotNullOrEmpty]
    public string ProductCode
    {
      get { return _ProductCode; }
      set { _ProductCode = value; }
    }

    private string _ModuleCode = "-1";

    [Parameter(Position = 5, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Code of the moduletag")]
    [ValidateNotNullOrEmpty]
    public string ModuleCode
    {
      get { return _ModuleCode; }
      set { _ModuleCode = value; }
    }

    private string _Path = "/data/";

    [Parameter(Position = 6, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to the license directory")]
    [ValidateNotNullOrEmpty]
    public string Path
    {
      get { return _Path; }
      set { _Path = value; }
    }

    private string _File = "";

    [Parameter(Position = 7, Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Search string of the license file")]
    [ValidateNotNullOrEmpty]
    public string File
    {
      get { return _File; }
      set { _File = value; }
    }

    public override void Run( )
    {
      // The argument order here differs from the parameter positions, so reordering the parameters
      // does not change this call.
      List<string> tagValue = omg.LicInfo(ProductCode, ModuleCode, Path, File, TagType, TagModuleCode, TagName);
      try
      {
        if (tagValue != null)
        {
          String[] result = tagValue.ToArray();
          // Zero or several lines write null. A null tagValue throws on ToArray, and the catch
          // also writes null.
          if (result.Length == 1)
            WriteObject(result[0]);
          else
            WriteObject(null);
        }
        else
          WriteObject(tagValue.ToArray());
      }
      catch (Exception)
      {
        WriteObject(null);
      }
    }
  }
}
