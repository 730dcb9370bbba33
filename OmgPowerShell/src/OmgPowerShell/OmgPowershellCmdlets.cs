/*
 * Set-OmDateTime sets the remote clock and optionally updates the NTP server and time zone in
 * config.cfg. It rebuilds config.lua from the same data and keeps .bak copies of both files. When
 * no time zone is given, it looks one up from the local Windows time zone in
 * timezoneinfo.simple_time_zone_map. Any failure during the configuration step is only a warning,
 * and the clock is still set with date -s. Get-OmGateBaseConfiguration writes whatever
 * GetBaseConfiguration returns.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TalvoBex;
using ZendaBex;
using foam_cswrapper;
using System.Globalization;


namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Set, "OmDateTime")]
    public class SetOmDateTime : OmgCmdlet
    {
        private string _Date;
        private string _Time;
        /// <summary>
        /// The unbound value default(DateTime) has Year 1, which Run treats as "no DateTime given".
        /// </summary>
        private DateTime _DateTime;
        private string _Ntp;
        private string _Timezone;
        private string _PackagesPath;

        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Date as string MM/DD/YY")]
        [ValidatePattern(@"^\d\d/\d\d/\d\d$")]
        public string Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Time as string HH:MM:SS")]
        [ValidatePattern(@"^\d\d:\d\d:\d\d$")]
        public string Time
        {
            get { return _Time; }
            set { _Time = value; }
        }
        
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Date and Time as DateTime object")]
        [ValidateNotNullOrEmpty]
        public DateTime DateTime
        {
            get { return _DateTime; }
            set { _DateTime = value; }
        }
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "NTP Server Address (eg. pool.ntp.org)")]
        [ValidatePattern(@"^[A-Za-z]+\.[A-Za-z]+\.[A-Za-z]+$")]
        public string NtpServer
        {
            get { return _Ntp; }
            set { _Ntp = value; }
        }
        [Parameter(ValueFromPipelineByPropertyName = true, HelpMessage = "Name of Timezone. 'Get-OmTimeZoneNames' retrieves a list of valid timezone names")]
        [ValidatePattern(@"^[A-Z][A-Za-z]+\/[A-Z][A-Za-z]+$")]
        public string Timezone
        {
            get { return _Timezone; }
            set { _Timezone = value; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Local path of installation packages")]
        [ValidateNotNullOrEmpty]
        public string PackagesPath
        {
            get { return _PackagesPath; }
            set { _PackagesPath = value; }
        }    
        
        public override void Run()
        {
            // Without a DateTime, both Date and Time must be given.
            if (DateTime.Year==1) 
            {
                if (string.IsNullOrEmpty(Date) || string.IsNullOrEmpty(Time)) throw new Exception("invalid Date/Time");
            }
            
            System.Globalization.CultureInfo enCulture = new System.Globalization.CultureInfo("en-US");
            string strDateTime = "";
            if (DateTime.Year==1) 
            {
                strDateTime = string.Format("{0} {1}", Date, Time);
                DateTime tmpDateTime;
                // Date and Time are joined and parsed strictly as MM/dd/yy HH:mm:ss, with a
                // 24-hour clock; a mismatch throws.
                if (!DateTime.TryParseExact(strDateTime,"MM/dd/yy HH:mm:ss",enCulture, DateTimeStyles.None, out tmpDateTime)) throw new Exception("invalid Date/Time");
                DateTime=tmpDateTime;
            }
            // This en-US string, in the format the parse above uses, is the value date -s receives
            // at the end.
            strDateTime = DateTime.ToString("MM/dd/yy HH:mm:ss",enCulture);
            
            string tmpCfg = SafeFileStream.GetTempFile("omg");
            try
            {
                omg.CheckConfigCfg(PackagesPath);
                omg.ScpDownloadFile("/data/","config.cfg", tmpCfg, true);
                CsFoamDataUnit fooCfg = new CsFoamDataUnit(true);
                // The return value of readData is not checked; isData alone gates every edit, so
                // with no data nothing is uploaded, but the clock is still set.
                fooCfg.readData(tmpCfg);
                if (fooCfg.isData()) {
                    if (!string.IsNullOrEmpty(NtpServer)) {
                        fooCfg.setString("Box.NtpServer",NtpServer,0);
                    }
                    if (!string.IsNullOrEmpty(Timezone)) {
                        fooCfg.setString("Box.TimeZone", Timezone,0);
                        // ValidatePattern limits Timezone to a letters-only Area/City form, which
                        // is the path under /usr/share/zoneinfo that gets copied.
                        omg.DoCmdSsh("cp /usr/share/zoneinfo/" + Timezone + " /etc/localtime");
                    }
                    else {
                        // The lookup matches the Windows standard name first; if no entry matches,
                        // it falls back to the UTC offset string.
                        ZoneInfo linkEntry =null;
                        string winid = System.TimeZone.CurrentTimeZone.StandardName;
                        foreach(ZoneInfo row in timezoneinfo.simple_time_zone_map) {
                            if (row.winid==winid) {
                                linkEntry=row;
                                break;
                            }
                        }
                        if (linkEntry==null) {
                          // The offset is taken for the current moment, so it includes any
                          // daylight-saving shift. Example: +1 hour 0 minutes gives "1:0", then
                          // "+1:0", then "+1"; +5 hours 30 minutes gives "+5:30".
                          string offset = string.Format("{0}:{1}",System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours,System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Minutes);
                          if (!offset.StartsWith("-")) offset="+" + offset;
                          if (offset.EndsWith(":0")) offset = offset.Substring(0,offset.IndexOf(":"));
                          foreach(ZoneInfo row in timezoneinfo.simple_time_zone_map) {
                              if (row.offset==offset) {
                                  linkEntry= row;
                                  break;
                              }
                          }
                        }
                        // If neither lookup finds an entry, the time zone is left unchanged.
                        if (linkEntry!=null) {
                            fooCfg.setString("Box.TimeZone", linkEntry.link,0);
                            omg.DoCmdSsh("cp /usr/share/zoneinfo/" + linkEntry.link  + " /etc/localtime");
                        }
                    }
                    // The edited data is saved locally, uploaded as config.cfg.tmp and rotated in
                    // with a .bak copy; config.lua is rebuilt from the same data and rotated in
                    // the same way.
                    fooCfg.writeData(tmpCfg);
                    omg.ScpUploadFile("/data/","config.cfg.tmp", tmpCfg);
                    omg.ScpDeleteFile("/data/","config.cfg.bak");
                    omg.ScpRenameFile("/data/","config.cfg","config.cfg.bak");
                    omg.ScpRenameFile("/data/","config.cfg.tmp","config.cfg");
                    Cfg2Lua luaCfg = new Cfg2Lua();
                    luaCfg.SaveFoamAsLua(fooCfg, 0);
                    byte[] bytLua = luaCfg.luaBytes();
                    omg.ScpWriteBinFile("/data/", "config.lua.tmp", bytLua);
                    omg.ScpDeleteFile("/data/","config.lua.bak");
                    omg.ScpRenameFile("/data/","config.lua","config.lua.bak");
                    omg.ScpRenameFile("/data/","config.lua.tmp","config.lua");
                }
            }
            catch (Exception ex)
            {
                // Errors are reduced to a warning, so the clock is set below even when the
                // configuration was not updated.
                WriteWarning(ex.Message);
            }
            finally
            {
                if (!string.IsNullOrEmpty(tmpCfg))
                {
                    if (System.IO.File.Exists(tmpCfg)) System.IO.File.Delete(tmpCfg);
                }
            }
            
            // The time string is passed inside single quotes, and the command's output lines are
            // written as an array.
            List<string> retObj = omg.DoCmdSsh("date -s '" + strDateTime  + "'");
            WriteObject(retObj.ToArray());
        }
    }
    
    /// <summary>
    /// Writes whatever object GetBaseConfiguration returns, unchanged.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmGateBaseConfiguration")]
    public class GetOmGateBaseConfiguration : OmgCmdlet
    {
        public override void Run()
        {
            object result = omg.GetBaseConfiguration();
            WriteObject(result);
        }
    }
}
