/*
 * Copies the remote /data/config.cfg to a local file, restores it from one, and reads the remote
 * clock. The restore uploads the file, downloads the stored copy to a temporary file, parses it
 * with CsFoamDataUnit and converts it to Lua with Cfg2Lua. It then replaces config.lua and keeps
 * the previous one as config.lua.bak, and the new configuration takes effect only after a reboot.
 * Get-OmDateTime runs a date command and parses the first output line that looks like a date.
 */
using System;
using System.Management.Automation;
using ZendaBex;
using TalvoBex;
using foam_cswrapper;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;


namespace OmgPowerShell
{
    [Cmdlet(VerbsData.Backup, "OmGateConfiguration")]
    public class BackupOmGateConfiguration : OmgCmdlet
    {
        /// <summary>
        /// The field is static, so all instances share it; Run assigns it on every path that does
        /// not throw, before writing it.
        /// </summary>
        private static string result;
        private string _Destination;
        [Parameter(Position = 1, Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "Backup path/filename.")]
        [ValidateNotNullOrEmpty]
        public string Destination
        {
            get { return _Destination; }
            set { _Destination = value; }
        }
        
        public override void Run()
        {
            try 
            {
                 
                // A negative size gives "No configuration found." and nothing is downloaded.
                if(omg.ScpGetFileSize("/data/","config.cfg") >=0)
                {
                    if (omg.ScpDownloadFile("/data/","config.cfg", _Destination, false)) result = "successful"; else result = "copy error";
                }
                else
                {
                    result = "No configuration found.";
                }
          }
          catch (Exception ex)
          {
             throw ex;
          }
          
          WriteObject(result);
      }
      
  }
    
  [Cmdlet(VerbsData.Restore, "OmGateConfiguration")]
  public class RestoreOmGateConfiguration : OmgCmdlet
  {
      private static string result;
      private string _Source;
      [Parameter(Position = 1, Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path/filename of config file to restore.")]
      [ValidateNotNullOrEmpty]
      public string Destination
      {
          get { return _Source; }
          set { _Source = value; }
      }
      
      public override void Run()
      {
          try 
          {
              // A missing local file is reported as text rather than as an exception.
              if (File.Exists(_Source))
              {
                  if (omg.ScpUploadFile("/data/", "config.cfg", _Source))
                  {
                      // The temporary file receives the downloaded copy and is deleted in the
                      // finally block, whether the restore succeeds or throws.
                      string tmpCfg = SafeFileStream.GetTempFile("omg");
                      try
                      {
                          // The file is read back from the appliance, so the Lua file is built
                          // from exactly what was stored there; when that holds no configuration,
                          // config.lua is left as it is.
                          omg.ScpDownloadFile("/data/", "config.cfg", tmpCfg, true);
                          CsFoamDataUnit fooCfg = new CsFoamDataUnit(true);
                          if (!fooCfg.readData(tmpCfg))
                          {
                              // The exception leaves config.cfg already uploaded while config.lua
                              // stays as it was.
                              throw new InvalidDataException("config.cfg read back from the gateway holds no configuration");
                          }
                          if (fooCfg.isData() && Identity != null)
                          {
                              WriteVerbose(string.Format("Identity: {0} ", Identity));
                          }
                          Cfg2Lua luaCfg = new Cfg2Lua();
                          luaCfg.SaveFoamAsLua(fooCfg, 0);
                          byte[] bytLua = luaCfg.luaBytes();
                          // The Lua file is written as config.lua.tmp first. The old backup is
                          // then deleted, the current config.lua becomes config.lua.bak, and the
                          // temporary file takes its name.
                          omg.ScpWriteBinFile("/data/", "config.lua.tmp", bytLua);
                          omg.ScpDeleteFile("/data/", "config.lua.bak");
                          omg.ScpRenameFile("/data/", "config.lua", "config.lua.bak");
                          omg.ScpRenameFile("/data/", "config.lua.tmp", "config.lua");
                          result = "Successful, reboot needed to activate restored configuration!";
                      }
                      catch (Exception exc)
                      {
                          throw exc;
                      }
                      finally
                      {
                          if (!string.IsNullOrEmpty(tmpCfg))
                          {
                              if (File.Exists(tmpCfg)) File.Delete(tmpCfg);
                          }
                      }
                  }
                  else result = "copy file error";
              }
              else result = "Source file not found.";
          }
          catch (Exception ex)
          {
              throw ex;
          }
          
          WriteObject(result);
      }
      
  }
  
  [Cmdlet(VerbsCommon.Get, "OmDateTime")]
  public class GetOmDateTime : OmgGetCmdlet
  {
      /// <summary>
      /// Output rows are tried in order, and only the first row the regex matches is parsed.
      /// </summary>
      public override void Run()
      {
        // Tries the numeric format first and runs plain date if that command fails.
        List<string> result = omg.DoCmd("if ! date +'%Y/%m/%d %H:%M:%S'; then date; fi;");
        // Group 1 holds the date and time: numeric, or the plain "Sun Jun  1 12:15:00 UTC 2025"
        // from its month on. A zone tag is dropped, and any remaining text (group 3) is appended
        // again so that the fallback formats can read a trailing year.
        Regex rexDateTime = new Regex(@"(\d+/\d+/\d+\s+\d+:\d+:\d+|[A-Z][a-z]{2}\s+\d+\s+\d+:\d+:\d+\s)(CET|CEST|UTC\s|[A-Z]+\s)*(.*)");
        foreach(string row in result) {
            if (rexDateTime.IsMatch(row)) 
            {
                WriteVerbose(row);
                // Numeric rows use group 1 alone, because group 3 is empty. For the plain form,
                // the parts join as "Jun  1 12:15:00 2025", and AllowInnerWhite in the second
                // format accepts the double space.
                string strDateTime = rexDateTime.Match(row).Groups[1].Value + rexDateTime.Match(row).Groups[3].Value;
                // en-US is used so that English month abbreviations parse whatever the host
                // culture is.
                CultureInfo enCulture = new CultureInfo("en-US");
                DateTime tmpDateTime;
                // The box's clock is 24-hour ("HH").
                if (!DateTime.TryParseExact(strDateTime,"yyyy/MM/dd HH:mm:ss",enCulture, DateTimeStyles.None, out tmpDateTime))
                {
                    if (!DateTime.TryParseExact(strDateTime,"MMM d HH:mm:ss yyyy",enCulture, DateTimeStyles.AllowInnerWhite, out tmpDateTime))
                    {
                        // The last attempt uses the current culture and any format it recognises.
                        if (!DateTime.TryParse(strDateTime, out tmpDateTime))
                        {
                            // An unparseable first match ends the cmdlet with "failed"; later rows
                            // are not tried.
                            WriteObject("failed");
                            return;
                        }
                    }
                }
                WriteObject(tmpDateTime);
                return;
            };
        }
        WriteObject("failed");
      }     
  }
}
