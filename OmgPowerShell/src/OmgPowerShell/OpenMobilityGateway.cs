/*
 * Provides three PowerShell cmdlets that change or query a gateway board through the omg object
 * inherited from OmgCmdlet. The two Set cmdlets follow the same path. They check the configuration
 * against the local packages path and copy /data/config.cfg over SCP into a temp file. They load
 * it into a CsFoamDataUnit, edit settings in memory and write it back to the temp file. Then they
 * replace config.cfg, and then a Cfg2Lua-generated config.lua, on the board through a .tmp/.bak
 * rename sequence. In the Set cmdlets, parameters that are not given keep sentinel defaults (-1,
 * empty or null), and Run reads these to decide what to change.
 */
using foam_cswrapper;
using ZendaBex;
using TalvoBex;
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

namespace OmgPowerShell
{
    /// <summary>
    /// Writes base hardware and network settings. The IP settings go straight to the board EEPROM,
    /// while ISDN line type, syslog target and D-channel entries are changed in config.cfg. Every
    /// parameter is optional: an int left at -1, an empty PriType or a null string marks a setting
    /// that was not given.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "OmGateBaseConfiguration")]
    public class SetOmGateBaseConfiguration : OmgCmdlet
    {
        /// <summary>
        /// Syslog server address. It is null unless SyslogIp is bound, and only a non-null value
        /// makes Run write the syslog keys.
        /// </summary>
        private string _SyslogIp;
        /// <summary>
        /// E1 or T1. Run sets both Box.IsdnT1 and Box.IsdnUlaw to false for E1 and to true for T1,
        /// and leaves them as downloaded while the value stays empty.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Type of PRI Interface (E1 or T1).")]
        [ValidateSet(new string[] { "E1", "T1" })]
        public string PriType { set { _PriType = value; }
            get { return this._PriType; }
        }
        string _PriType = "";

        /// <summary>
        /// Count of PRI D-channels (entries 0 and 1) to mark valid. Left at -1, no entry passes the
        /// n &lt; _NumberOfPri test, so both PRI entries are marked invalid rather than left as
        /// they were.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Number of PRI Interfaces used (0-2).")]
        [ValidateRange(0, 2)]
        public int NumberOfPri { set { _NumberOfPri = value; }
            get { return this._NumberOfPri; }
        }
        int _NumberOfPri = -1;

        /// <summary>
        /// Count of BRI D-channels, which are entries 2 to 5. Entry n is valid when n &lt;
        /// _NumberOfBri + 2: a value of 2 enables entries 2 and 3, and the default -1 enables none.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Number of BRI Interfaces used (0-4).")]
        [ValidateRange(0, 4)]
        public int NumberOfBri { set { _NumberOfBri = value; }
            get { return this._NumberOfBri; }
        }

        int _NumberOfBri = -1;

        /// <summary>
        /// B-channels for the first PRI (entry 0). The range accepts 1 to 30 for either line type.
        /// Left at -1, it is treated as zero channels.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Number of B-Channels used (E1: 1-30, T1: 1-23).")]
        [ValidateRange(1, 30)]
        public int Pri1Channels { set { _Pri1Channels = value; }
            get { return this._Pri1Channels; }
        }

        int _Pri1Channels = -1;

        /// <summary>
        /// B-channels for the second PRI (entry 1), handled the same way as Pri1Channels.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Number of B-Channels used (E1: 1-30, T1: 1-23).")]
        [ValidateRange(1, 30)]
        public int Pri2Channels { set { _Pri2Channels = value; }
            get { return this._Pri2Channels; }
        }

        int _Pri2Channels = -1;

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "IP Address of Syslog Server.")]
        [ValidatePattern(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$")]
        public string SyslogIp { set { _SyslogIp = value; }
            get { return this._SyslogIp; }
        }

        /// <summary>
        /// 0 selects static addressing and 1 selects DHCP. Left at -1, Run writes nothing to the
        /// EEPROM and all IP fields are ignored.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Enable use of DHCP.")]
        [ValidateRange(0, 1)]
        public int UseDhcp { set { _UseDhcp = value; }
            get { return this._UseDhcp; }
        }
        int _UseDhcp = -1;

        /// <summary>
        /// Static IP settings. Each one is appended to the EEPROM string only when it is non-empty,
        /// and only when UseDhcp is 0.
        /// </summary>
        private string _IpAddress; private string _IpMask; private string _IpGateway; private string _IpDns1; private string _IpDns2;

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "IP Address of Gateway Board.")]
        [ValidatePattern(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$")]
        public string IpAddress { set { _IpAddress = value; }
            get { return this._IpAddress; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "IP Mask of Gateway Board.")]
        [ValidatePattern(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$")]
        public string IpMask { set { _IpMask = value; }
            get { return this._IpMask; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "IP Gateway Address of Gateway Board.")]
        [ValidatePattern(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$")]
        public string IpGateway { set { _IpGateway = value; }
            get { return this._IpGateway; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Primary DNS used by Gateway Board.")]
        [ValidatePattern(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$")]
        public string IpDns1 { set { _IpDns1 = value; }
            get { return this._IpDns1; }
        }

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Secondary DNS used by Gateway Board.")]
        [ValidatePattern(@"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$")]
        public string IpDns2 { set { _IpDns2 = value; }
            get { return this._IpDns2; }
        }

        /// <summary>
        /// Local packages path, handed to omg.CheckConfigCfg before the configuration is
        /// downloaded.
        /// </summary>
        string _PackagesPath;

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Local path of installation packages")]
        [ValidateNotNullOrEmpty]
        public string PackagesPath { set { _PackagesPath = value; }
            get { return this._PackagesPath; }
        }

        /// <summary>
        /// Loads config.cfg from the board, applies the given settings and puts the file back. The
        /// temp file path is taken before the try block so the finally block can delete it on both
        /// success and failure. If the download does not load as data (isData false), nothing is
        /// changed and no OK is written.
        /// </summary>
        public override void Run() {
            string foamDataFilePath = SafeFileStream.GetTempFile("omg");
            try {
                omg.CheckConfigCfg(PackagesPath);
                // config.cfg is copied from /data/ into the local temp file, which readData then
                // loads.
                omg.ScpDownloadFile("/data/", "config.cfg", foamDataFilePath, true);
                CsFoamDataUnit configData = new CsFoamDataUnit(true);
                configData.readData(foamDataFilePath);
                if (configData.isData()) {
                    WriteVerbose(string.Format("Identity: {0} ", Identity));
                    // write ip data to gateway eeprom
                    switch (_UseDhcp) {
                        case 0:
                            // static
                            string eeData = "IP_DHCPMODE=STATIC";
                            if (!string.IsNullOrEmpty(_IpAddress)) { eeData += " IP_ADDRESS=" + _IpAddress; }
                            if (!string.IsNullOrEmpty(_IpMask)) { eeData += " IP_MASK=" + _IpMask; }
                            if (!string.IsNullOrEmpty(_IpGateway)) { eeData += " IP_GW=" + _IpGateway; }
                            if (!string.IsNullOrEmpty(_IpDns1)) { eeData += " IP_DNS1=" + _IpDns1; }
                            if (!string.IsNullOrEmpty(_IpDns2)) { eeData += " IP_DNS2=" + _IpDns2; }
                            // The EEPROM is written before any config.cfg change, so a later
                            // failure still leaves this write in place.
                            omg.WriteEeprom(eeData);
                            break;
                        // DHCP mode sends only the mode key; any IP parameters given are not sent.
                        case 1:
                            // dhcp
                            string eeDataDhcp = "IP_DHCPMODE=CLIENT";
                            omg.WriteEeprom(eeDataDhcp);
                            break;
                        // UseDhcp not given (-1): the EEPROM is not touched.
                        default:
                            break;
                    }
                    // Gemeinsame Einstellungen
                    switch (_PriType) {
                        case "E1":
                            configData.setBool("Box.IsdnT1", false, 0);
                            configData.setBool("Box.IsdnUlaw", false, 0);
                            break;
                        case "T1":
                            configData.setBool("Box.IsdnT1", true, 0);
                            configData.setBool("Box.IsdnUlaw", true, 0);
                            break;
                        default:
                            break;
                    }
                    // bei gesetzter Syslog IP Syslog setzen
                    if (_SyslogIp != null) {
                        // The protocol is fixed to tcp alongside the destination. Without
                        // SyslogIp, both keys keep their downloaded values.
                        configData.setString("Box.SyslogDestination", _SyslogIp, 0);
                        configData.setString("Box.SyslogProtocol", "tcp", 0);
                    }
                    // set gateway mode
                    configData.setBool("Box.GatewayMode", true, 0);

                    // jetzt die Projektmodus-Einstellungen
                    configData.setBool("Box.SimpleConfigMode", true, 0);

                    // PRI entries 0 and 1 of Box.DChannel. useCh comes from Pri1Channels for entry
                    // 0 and from Pri2Channels for entry 1. An entry missing from the file
                    // (getSubUnit false) is skipped.
                    for (int n = 0; n < 2; n++) {
                        int useCh;
                        if (n == 0) { useCh = _Pri1Channels; } else { useCh = _Pri2Channels; }
                        CsFoamDataUnit dc = new CsFoamDataUnit();
                        if (configData.getSubUnit("Box.DChannel", n, ref dc)) {
                            // With NumberOfPri 1, only entry 0 passes and entry 1 is marked
                            // invalid; with 0, both are invalid.
                            if (n < _NumberOfPri) {
                                dc.setBool("CfgValid", true, 0);
                            } else {
                                dc.setBool("CfgValid", false, 0);
                            }
                            // BChannelNum, the UseChannels* counts and BChannelMap follow useCh; not
                            // given (-1) counts as no channels.
                            dc.setUShort("BChannelNum", (ushort)Math.Max(useCh, 0), 0);
                            // BChannelMap is a 30-character string with one flag per B-channel,
                            // where the first useCh flags are 1. For example, useCh 5 gives
                            // '11111' followed by 25 zeros, and -1 gives all zeros.
                            StringBuilder mapping = new StringBuilder();
                            for (int j = 0; j < 30; j++) {
                                if (j < useCh) { mapping.Append("1"); } else { mapping.Append("0"); }
                            }
                            dc.setString("BChannelMap", mapping.ToString(), 0);
                            // Protocol is set to 2 on every PRI entry found, valid or not.
                            dc.setLong("Protocol", 2, 0);
                            dc.setUShort("UseChannels", (ushort)Math.Max(useCh, 0), 0);
                            dc.setUShort("UseChannelsRX", (ushort)Math.Max(useCh, 0), 0);
                            dc.setUShort("UseChannelsTX", (ushort)Math.Max(useCh, 0), 0);

                        }
                    }
                    // bri configuration 
                    for (int n = 2; n < 6; n++) {
                        CsFoamDataUnit dc = new CsFoamDataUnit();
                        if (configData.getSubUnit("Box.DChannel", n, ref dc)) {
                            // set BRI to valid
                            if (n < _NumberOfBri + 2) {
                                dc.setBool("CfgValid", true, 0);
                            } else {
                                dc.setBool("CfgValid", false, 0);
                            }
                            // Each BRI entry found, valid or not, gets two B-channels with map
                            // '11', protocol 2 and two channels in each direction.
                            dc.setUShort("BChannelNum", 2, 0);
                            dc.setString("BChannelMap", "11", 0);
                            dc.setLong("Protocol", 2, 0);
                            dc.setUShort("UseChannels", 2, 0);
                            dc.setUShort("UseChannelsRX", 2, 0);
                            dc.setUShort("UseChannelsTX", 2, 0);

                        }
                    }
                    // The edited data is written back over the same temp file, which is then
                    // uploaded.
                    configData.writeData(foamDataFilePath);
                    // Upload as config.cfg.tmp, drop the old .bak, rename the live file to .bak,
                    // then move the .tmp into place. The live name changes only after the upload
                    // has finished, and the previous configuration remains as config.cfg.bak.
                    omg.ScpUploadFile("/data/", "config.cfg.tmp", foamDataFilePath);
                    omg.ScpDeleteFile("/data/", "config.cfg.bak");
                    omg.ScpRenameFile("/data/", "config.cfg", "config.cfg.bak");
                    omg.ScpRenameFile("/data/", "config.cfg.tmp", "config.cfg");
                    // config.lua is generated from the same in-memory configData, so it matches
                    // the config.cfg just uploaded. It is sent from bytes rather than a local file
                    // and rotated through .tmp and .bak in the same way.
                    Cfg2Lua cfgConverter = new Cfg2Lua();
                    cfgConverter.SaveFoamAsLua(configData, 0);
                    byte[] luaData = cfgConverter.luaBytes();
                    omg.ScpWriteBinFile("/data/", "config.lua.tmp", luaData);
                    omg.ScpDeleteFile("/data/", "config.lua.bak");
                    omg.ScpRenameFile("/data/", "config.lua", "config.lua.bak");
                    omg.ScpRenameFile("/data/", "config.lua.tmp", "config.lua");
                    // good command
                    WriteObject("OK");
                }
            }
            catch (Exception ex) {
                // Any failure from the SCP calls or the data unit propagates to the caller; the
                // finally block still runs.
                throw ex;
            }
            finally {
                // The temp file is deleted in every outcome, whenever it exists.
                if (!string.IsNullOrEmpty(foamDataFilePath) && File.Exists(foamDataFilePath)) {
                    File.Delete(foamDataFilePath);
                }
            }
        }
    }

    /// <summary>
    /// Returns whatever omg.GetBaseDialPlan yields as a single pipeline object, without changing
    /// the board.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmGateBaseDialplan")]
    public class GetOmGateBaseDialplan : OmgCmdlet
    {
        public override void Run() {
            object dialplan = omg.GetBaseDialPlan();
            WriteObject(dialplan);
        }
    }

    /// <summary>
    /// Rewrites the dial plan in config.cfg. For ISDN D-channel entries 0 to 5, it rebuilds one
    /// inbound and three outbound call-processing rules that route calls to MediationServer over
    /// SIP. For analog entries 6 to 9, it builds per-port rules from Analog1 to Analog4. The
    /// mandatory parameters are built into the rule strings, and the file is saved and rotated in
    /// the same way as the base configuration.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "OmGateBaseDialplan")]
    public class SetOmGateBaseDialplan : OmgCmdlet
    {


        /// <summary>
        /// Number of characters the inbound rule takes from the called number as the extension. A
        /// value of 0 makes the rule pass the whole number and switches ISDN entries 2 to 5 to
        /// protocol 3.
        /// </summary>
        int _ExtensionLength = -1;
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Number of incoming digits.")]
        [ValidateRange(0, 10)]
        public int ExtensionLength { set { _ExtensionLength = value; }
            get { return this._ExtensionLength; }
        }

        string _E164Prefix;

        /// <summary>
        /// Must start with '+' followed by digits. It is prepended to the extension on inbound
        /// calls and, with its '+' escaped, matched in the first outbound rule.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "E.164 Number Prefix (without extension).")]
        [ValidatePattern(@"^\+\d+")]
        public string E164Prefix { set { _E164Prefix = value; }
            get { return this._E164Prefix; }
        }

        int _CountryCode = -1;
        /// <summary>
        /// Stored as text both in Box.RingBackCountry and in each GateParams CountryCode.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Country Code (e.g. 1 for USA, 49 for Germany).")]
        [ValidateRange(1, 999)]
        public int CountryCode { set { _CountryCode = value; }
            get { return this._CountryCode; }
        }

        string _MediationServer;
        /// <summary>
        /// Written into each GateParams SimpleDestination and into each inbound rule's SIP gateway
        /// address.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "FQDN of MediationServer with SBA Hardware")]
        [ValidateNotNullOrEmpty]
        public string MediationServer { set { _MediationServer = value; }
            get { return this._MediationServer; }
        }

        string _Analog1;
        /// <summary>
        /// Analog port numbers map in order to D-channel entries 6 to 9. A port whose number stays
        /// null is marked invalid; a number that is set becomes the port's caller ID and its
        /// outbound match.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "E.164 Number for Analog Port 1 (FXS1).")]
        [ValidatePattern(@"^\+\d+")]
        public string Analog1 { set { _Analog1 = value; }
            get { return this._Analog1; }
        }

        string _Analog2;
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "E.164 Number for Analog Port 2 (FXS2).")]
        [ValidatePattern(@"^\+\d+")]
        public string Analog2 { set { _Analog2 = value; }
            get { return this._Analog2; }
        }

        string _Analog3;
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "E.164 Number for Analog Port 3 (FXS3).")]
        [ValidatePattern(@"^\+\d+")]
        public string Analog3 { set { _Analog3 = value; }
            get { return this._Analog3; }
        }

        string _Analog4;
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "E.164 Number for Analog Port 4 (FXS4).")]
        [ValidatePattern(@"^\+\d+")]
        public string Analog4 { set { _Analog4 = value; }
            get { return this._Analog4; }
        }
        /// <summary>
        /// Backing flag for TLS. It is false unless a string that Boolean.TryParse accepts as true
        /// is bound.
        /// </summary>
        bool _TLS;
        // easy conversion between bool and string (otherwise no positional parameters)
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "TLS enabled")]
        [ValidatePattern("([tT][rR][uU][eE])|([fF][aA][lL][sS][eE])")]
        public string TLS {
            set { Boolean.TryParse(value, out _TLS);}
            get { return _TLS.ToString(); }
        }

        /// <summary>
        /// Local packages path, handed to omg.CheckConfigCfg before the download.
        /// </summary>
        string _PackagesPath;

        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true, HelpMessage = "Local path of installation packages")]
        [ValidateNotNullOrEmpty]
        public string PackagesPath { set { _PackagesPath = value; }
            get { return this._PackagesPath; }
        }

        /// <summary>
        /// Passed by reference to getString when IlidType is read. It is static, so one field is
        /// shared by every instance of this cmdlet.
        /// </summary>
        static int iErr;

        /// <summary>
        /// Follows the same download, edit and rotate path as the base configuration. Nothing is
        /// written and no OK is returned when the download does not load as data.
        /// </summary>
        public override void Run() {
            string foamDataFilePath = SafeFileStream.GetTempFile("omg");
            try {
                omg.CheckConfigCfg(PackagesPath);
                omg.ScpDownloadFile("/data/", "config.cfg", foamDataFilePath, true);
                CsFoamDataUnit configData = new CsFoamDataUnit(true);
                configData.readData(foamDataFilePath);
                if (configData.isData()) {
                    WriteVerbose(string.Format("Identity: {0} ", Identity));
                    // set gateway mode
                    configData.setBool("Box.GatewayMode", true, 0);

                    // jetzt die Projektmodus-Einstellungen
                    configData.setBool("Box.SimpleConfigMode", true, 0);

                    // additional configuration for sip ports and country code
                    configData.setString("Box.RingBackCountry", _CountryCode.ToString(), 0);
                    // SIP binds to 5066 and SIP over TLS to 5067. The inbound rules below use the
                    // same port numbers toward MediationServer.
                    configData.setString("Box.SipBindPort", "5066", 0);
                    configData.setString("Box.SipTlsBindPort", "5067", 0);

                    // einstellungen der D-Channels
                    for (int n = 0; n < 6; n++) {
                        // Entries 0 to 5 are the ISDN D-channels. An entry whose IlidType reads
                        // 'S0' gets two channels in each direction. Because of the &&, IlidType is
                        // only read when the entry exists.
                        CsFoamDataUnit dc = new CsFoamDataUnit();
                        if (configData.getSubUnit("Box.DChannel", n, ref dc) && dc.getString("IlidType", "", ref iErr, 0).Equals("S0")) {
                            dc.setUShort("UseChannels", 2, 0);
                            dc.setUShort("UseChannelsRX", 2, 0);
                            dc.setUShort("UseChannelsTX", 2, 0);
                        }
                        // ExtLength is set on entries 0 to 5. Protocol is set only on entries 2 to
                        // 5: to 3 when ExtensionLength is 0, and to 2 otherwise.
                        dc.setString("ExtLength", _ExtensionLength.ToString(), 0);
                        if (n > 1) {
                            if (_ExtensionLength == 0) {
                                dc.setLong("Protocol", 3, 0);
                            } else {
                                dc.setLong("Protocol", 2, 0);
                            }
                        }
                        // Rules live in the GateParams sub-unit, so an entry without one gets no
                        // rules.
                        CsFoamDataUnit gp = new CsFoamDataUnit();
                        //gateParams
                        if (dc.getSubUnit("GateParams", 0, ref gp)) {
                            gp.setString("SimpleDestination", _MediationServer, 0);
                            gp.setString("InternationalPhone", _E164Prefix, 0);
                            gp.setString("CountryCode", _CountryCode.ToString(), 0);

                            gp.setULong("Mode", 2, 0); // default dial plan
                            //  erstelle die Regeln
                            int callProcCount = gp.getMemberCount("CallProcTable");
                            // Clears the existing table. The count is read once, and element 0 is
                            // removed that many times; for example, 3 rules means three removals
                            // of whichever element is currently first.
                            while (callProcCount-- > 0) {
                                gp.removeElement("CallProcTable", 0);
                                gp.getMemberCount("CallProcTable");
                            }
                            callProcCount = gp.getMemberCount("CallProcTableOut");
                            while (callProcCount-- > 0) {
                                gp.removeElement("CallProcTableOut", 0);
                                gp.getMemberCount("CallProcTableOut");
                            }
                            // A single inbound rule at index 0, addressed by dotted
                            // 'CallProcTable.x' keys. Its expression sees four comma-separated
                            // fields whose captures \1 to \4 fill the called, two calling and
                            // redirected numbers, in that order.
                            gp.createSubUnit("CallProcTable", 0);
                            gp.setString("CallProcTable.Description", "Ocs Inbound Rule", 0);
                            gp.setString("CallProcTable.cngDetection", "off", 0);
                            gp.setString("CallProcTable.cngDetectionTimeout", "15", 0);
                            gp.setString("CallProcTable.action", "stop", 0);
                            gp.setString("CallProcTable.disabled", "no", 0);
                            gp.setString("CallProcTable.Destination", "SIP", 0);
                            // RegularExpression is set only for entries 2 to 5. With
                            // ExtensionLength 0, the whole called number is captured. Otherwise
                            // the first capture is that many dots cut from a ten-dot string; for
                            // example, 4 gives '^(....),(.*),(.*),(.*)', which matches a called
                            // number of exactly four characters.
                            if (n > 1) {
                                if (_ExtensionLength == 0) {
                                    gp.setString("CallProcTable.RegularExpression", "^(.*),(.*),(.*),(.*)", 0);
                                } else {
                                    gp.setString("CallProcTable.RegularExpression", @"^(" + @"..........".Substring(0, _ExtensionLength) + "),(.*),(.*),(.*)", 0);
                                }
                            }
                            // The called number becomes the prefix plus capture 1. For example,
                            // E164Prefix '+4930' and a called number of '1234' give '+49301234'.
                            gp.setString("CallProcTable.replacedCalledPartyNumber", _E164Prefix + @"\1", 0);
                            gp.setString("CallProcTable.replacedCallingPartyNumber1", @"\2", 0);
                            gp.setString("CallProcTable.replacedCallingPartyNumber2", @"\3", 0);
                            gp.setString("CallProcTable.replacedRedirectedPartyNumber", @"\4", 0);
                            gp.setString("CallProcTable.replacedFaxCSID", "", 0);
                            gp.setString("CallProcTable.sipDefaultGatewayIpAddress", _MediationServer, 0);
                            // The TLS flag picks both mode and port here, so the two always agree.
                            gp.setString("CallProcTable.sipDefaultGatewayIpMode", _TLS ? "TLS" : "TCP", 0);
                            gp.setString("CallProcTable.sipDefaultGatewayIpPort", _TLS ? "5067" : "5066", 0);
                            gp.setString("CallProcTable.AdditionalParameters", "", 0);
                            gp.setString("CallProcTable.faxRouting", "off", 0);
                            gp.setString("CallProcTable.faxDestination", "SIP", 0);
                            // The fax branch has routing off and its own pass-through expression.
                            // Its SIP target is left empty, on TCP 5060.
                            gp.setString("CallProcTable.faxRegularExpression", @"(.*),(.*),(.*),(.*)", 0);
                            gp.setString("CallProcTable.faxReplacedCalledPartyNumber", @"\1", 0);
                            gp.setString("CallProcTable.faxReplacedCallingPartyNumber1", @"\2", 0);
                            gp.setString("CallProcTable.faxReplacedCallingPartyNumber2", @"\3", 0);
                            gp.setString("CallProcTable.faxReplacedRedirectedPartyNumber", @"\4", 0);
                            gp.setString("CallProcTable.faxReplacedFaxCSID", "", 0);
                            gp.setString("CallProcTable.faxSipDefaultGatewayIpAddress", "", 0);
                            gp.setString("CallProcTable.faxSipDefaultGatewayIpMode", "TCP", 0);
                            gp.setString("CallProcTable.faxSipDefaultGatewayIpPort", "5060", 0);
                            gp.setString("CallProcTable.faxAdditionalParameters", "", 0);

                            // Three outbound rules at indexes 0 to 2, each filled through cpt
                            // after getSubUnit binds it to the new element. The first two continue
                            // with action 'next', and the last one stops.
                            CsFoamDataUnit cpt = new CsFoamDataUnit();
                            gp.createSubUnit("CallProcTableOut", 0);
                            gp.getSubUnit("CallProcTableOut", 0, ref cpt);
                            cpt.setString("Description", "OCS Outbound Rule", 0);
                            // The '\' before the prefix escapes its leading '+' in the expression.
                            // For example, '+4930' yields '^(.*),\+4930(.*),.*,(.*)', so capture 2
                            // is the calling number with the prefix removed.
                            cpt.setString("RegularExpression", @"^(.*)," + @"\" + _E164Prefix + @"(.*),.*,(.*)", 0);
                            cpt.setString("replacedCalledPartyNumber", @"\1", 0);
                            cpt.setString("replacedCallingPartyNumber1", @"\2", 0);
                            cpt.setString("replacedRedirectedPartyNumber", @"\3", 0);
                            cpt.setString("action", "next", 0);
                            cpt.setString("disabled", "no", 0);
                            cpt.Dispose();

                            gp.createSubUnit("CallProcTableOut", 1);
                            gp.getSubUnit("CallProcTableOut", 1, ref cpt);
                            cpt.setString("Description", "Redirected Calls", 0);
                            // The second rule matches a calling number that starts with '+' and
                            // sets the calling number to empty, keeping the called and redirected
                            // numbers.
                            cpt.setString("RegularExpression", @"^(.*),\+(.*),.*,(.*)", 0);
                            cpt.setString("replacedCalledPartyNumber", @"\1", 0);
                            cpt.setString("replacedCallingPartyNumber1", "", 0);
                            cpt.setString("replacedRedirectedPartyNumber", @"\3", 0);
                            cpt.setString("action", "next", 0);
                            cpt.setString("disabled", "no", 0);
                            cpt.Dispose();

                            gp.createSubUnit("CallProcTableOut", 2);
                            gp.getSubUnit("CallProcTableOut", 2, ref cpt);
                            cpt.setString("Description", "OCS Outbound Route", 0);
                            // The last rule takes called numbers that start with a digit, and its
                            // action 'stop' ends processing.
                            cpt.setString("RegularExpression", @"^([0-9].*),(.*),.*,(.*)", 0);
                            cpt.setString("replacedCalledPartyNumber", @"\1", 0);
                            cpt.setString("replacedCallingPartyNumber1", @"\2", 0);
                            cpt.setString("replacedRedirectedPartyNumber", @"\3", 0);
                            cpt.setString("action", "stop", 0);
                            cpt.setString("disabled", "no", 0);
                            cpt.Dispose();
                        }
                    }
                    // jetzt die analogen Ports
                    for (int n = 6; n < 10; n++) {
                        // Analog ports are D-channel entries 6 to 9. callerId takes Analog1 for
                        // entry 6 through Analog4 for entry 9, and stays null for a port with no
                        // number.
                        string callerId = null;
                        CsFoamDataUnit dc = new CsFoamDataUnit();
                        if (configData.getSubUnit("Box.DChannel", n, ref dc)) {
                            switch (n) {
                                case 6:
                                    if (_Analog1 != null) {
                                        callerId = _Analog1;
                                    }
                                    break;
                                case 7:
                                    if (_Analog2 != null) {
                                        callerId = _Analog2;
                                    }
                                    break;
                                case 8:
                                    if (_Analog3 != null) {
                                        callerId = _Analog3;
                                    }
                                    break;
                                case 9:
                                    if (_Analog4 != null) {
                                        callerId = _Analog4;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // A port without a number is disabled. A port with a number is enabled
                            // with one channel in each direction, and its rules are rebuilt.
                            if (callerId == null) {
                                dc.setBool("CfgValid", false, 0);
                            } else {
                                dc.setBool("CfgValid", true, 0);
                                dc.setUShort("UseChannels", 1, 0);
                                dc.setUShort("UseChannelsRX", 1, 0);
                                dc.setUShort("UseChannelsTX", 1, 0);

                                CsFoamDataUnit gp = new CsFoamDataUnit();
                                //gateParams
                                if (dc.getSubUnit("GateParams", 0, ref gp)) {
                                    gp.setString("SimpleDestination", _MediationServer, 0);
                                    // InternationalPhone takes the port's own number here, not
                                    // E164Prefix.
                                    gp.setString("InternationalPhone", callerId, 0);
                                    gp.setString("CountryCode", _CountryCode.ToString(), 0);
                                    //  erstelle die Regeln
                                    int callProcCount = gp.getMemberCount("CallProcTable");
                                    // Clears both tables with the same read-once, remove-first
                                    // loop as for the ISDN entries.
                                    while (callProcCount-- > 0) {
                                        gp.removeElement("CallProcTable", 0);
                                        gp.getMemberCount("CallProcTable");
                                    }
                                    callProcCount = gp.getMemberCount("CallProcTableOut");
                                    while (callProcCount-- > 0) {
                                        gp.removeElement("CallProcTableOut", 0);
                                        gp.getMemberCount("CallProcTableOut");
                                    }
                                    gp.createSubUnit("CallProcTable", 0);
                                    gp.setString("CallProcTable.Description", "Ocs Inbound Rule", 0);
                                    gp.setString("CallProcTable.cngDetection", "off", 0);
                                    gp.setString("CallProcTable.cngDetectionTimeout", "15", 0);
                                    gp.setString("CallProcTable.action", "stop", 0);
                                    gp.setString("CallProcTable.disabled", "no", 0);
                                    gp.setString("CallProcTable.Destination", "SIP", 0);

                                    // On an analog port, the called number must end in '#', which
                                    // is left out of capture 1. The calling number is replaced
                                    // with the port's own number instead of a capture.
                                    gp.setString("CallProcTable.RegularExpression", @"^(.*)#,(.*),(.*),(.*)", 0);

                                    gp.setString("CallProcTable.replacedCalledPartyNumber", @"\1", 0);
                                    gp.setString("CallProcTable.replacedCallingPartyNumber1", callerId, 0);
                                    gp.setString("CallProcTable.replacedCallingPartyNumber2", @"\3", 0);
                                    gp.setString("CallProcTable.replacedRedirectedPartyNumber", @"\4", 0);
                                    gp.setString("CallProcTable.replacedFaxCSID", "", 0);
                                    gp.setString("CallProcTable.sipDefaultGatewayIpAddress", _MediationServer, 0);
                                    gp.setString("CallProcTable.sipDefaultGatewayIpMode", _TLS ? "TLS" : "TCP", 0);
                                    gp.setString("CallProcTable.sipDefaultGatewayIpPort", _TLS ? "5067" : "5066", 0);
                                    gp.setString("CallProcTable.AdditionalParameters", "", 0);
                                    gp.setString("CallProcTable.faxRouting", "off", 0);
                                    gp.setString("CallProcTable.faxDestination", "SIP", 0);
                                    gp.setString("CallProcTable.faxRegularExpression", @"(.*),(.*),(.*),(.*)", 0);
                                    gp.setString("CallProcTable.faxReplacedCalledPartyNumber", @"\1", 0);
                                    gp.setString("CallProcTable.faxReplacedCallingPartyNumber1", @"\2", 0);
                                    gp.setString("CallProcTable.faxReplacedCallingPartyNumber2", @"\3", 0);
                                    gp.setString("CallProcTable.faxReplacedRedirectedPartyNumber", @"\4", 0);
                                    gp.setString("CallProcTable.faxReplacedFaxCSID", "", 0);
                                    gp.setString("CallProcTable.faxSipDefaultGatewayIpAddress", "", 0);
                                    gp.setString("CallProcTable.faxSipDefaultGatewayIpMode", "TCP", 0);
                                    gp.setString("CallProcTable.faxSipDefaultGatewayIpPort", "5060", 0);
                                    gp.setString("CallProcTable.faxAdditionalParameters", "", 0);


                                    CsFoamDataUnit cpt = new CsFoamDataUnit();
                                    gp.createSubUnit("CallProcTableOut", 0);
                                    gp.getSubUnit("CallProcTableOut", 0, ref cpt);
                                    cpt.setString("Description", "OCS Outbound Rule", 0);
                                    // The same first outbound rule as on the ISDN entries, still
                                    // using E164Prefix.
                                    cpt.setString("RegularExpression", @"^(.*)," + @"\" + _E164Prefix + @"(.*),.*,(.*)", 0);
                                    cpt.setString("replacedCalledPartyNumber", @"\1", 0);
                                    cpt.setString("replacedCallingPartyNumber1", @"\2", 0);
                                    cpt.setString("replacedRedirectedPartyNumber", @"\3", 0);
                                    cpt.setString("action", "next", 0);
                                    cpt.setString("disabled", "no", 0);

                                    gp.createSubUnit("CallProcTableOut", 1);
                                    gp.getSubUnit("CallProcTableOut", 1, ref cpt);
                                    cpt.setString("Description", "Redirected Calls", 0);
                                    cpt.setString("RegularExpression", @"^(.*),\+(.*),.*,(.*)", 0);
                                    cpt.setString("replacedCalledPartyNumber", @"\1", 0);
                                    cpt.setString("replacedCallingPartyNumber1", "", 0);
                                    cpt.setString("replacedRedirectedPartyNumber", @"\3", 0);
                                    cpt.setString("action", "next", 0);
                                    cpt.setString("disabled", "no", 0);

                                    gp.createSubUnit("CallProcTableOut", 2);
                                    gp.getSubUnit("CallProcTableOut", 2, ref cpt);
                                    cpt.setString("Description", "OCS Outbound Route", 0);
                                    // The last rule matches only a called number equal to the port
                                    // number; for example, '+49301234' yields
                                    // '^(\+49301234),(.*),.*,(.*)'.
                                    cpt.setString("RegularExpression", @"^(" + @"\" + callerId + @"),(.*),.*,(.*)", 0);
                                    cpt.setString("replacedCalledPartyNumber", @"\1", 0);
                                    cpt.setString("replacedCallingPartyNumber1", @"\2", 0);
                                    cpt.setString("replacedRedirectedPartyNumber", @"\3", 0);
                                    cpt.setString("action", "stop", 0);
                                    cpt.setString("disabled", "no", 0);
                                }
                            }
                        }
                    }
                    // Saved and rotated through .tmp and .bak exactly as in the base configuration
                    // cmdlet.
                    configData.writeData(foamDataFilePath);
                    omg.ScpUploadFile("/data/", "config.cfg.tmp", foamDataFilePath);
                    omg.ScpDeleteFile("/data/", "config.cfg.bak");
                    omg.ScpRenameFile("/data/", "config.cfg", "config.cfg.bak");
                    omg.ScpRenameFile("/data/", "config.cfg.tmp", "config.cfg");
                    Cfg2Lua cfgConverter = new Cfg2Lua();
                    cfgConverter.SaveFoamAsLua(configData, 0);
                    byte[] luaData = cfgConverter.luaBytes();
                    omg.ScpWriteBinFile("/data/", "config.lua.tmp", luaData);
                    omg.ScpDeleteFile("/data/", "config.lua.bak");
                    omg.ScpRenameFile("/data/", "config.lua", "config.lua.bak");
                    omg.ScpRenameFile("/data/", "config.lua.tmp", "config.lua");
                    WriteObject("OK");
                }
            }
            catch (Exception ex) {
                // Failures propagate to the caller, and the finally block still removes the temp
                // file.
                throw ex;
            }
            finally {
                if (!string.IsNullOrEmpty(foamDataFilePath) && File.Exists(foamDataFilePath)) {
                    File.Delete(foamDataFilePath);
                }
            }
        }
    }

    /// <summary>
    /// Reports a dial test state from marker files in /tmp. It returns 'successfull' when
    /// dialtest.done exists, 'wait for call' when only dialtest exists, and 'inactive' otherwise.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmInboundCallResult")]
    public class GetOmInboundCallResult : OmgCmdlet
    {
        /// <summary>
        /// Static, so the value is shared across instances. Run resets it to 'inactive' at the
        /// start of every call.
        /// </summary>
        private static string result;

        public override void Run() {
            result = "inactive";
            try {
                // A non-negative size is taken to mean the file is present.
                if (omg.ScpGetFileSize("/tmp/", "dialtest.done") >= 0) {
                    // Deleting the marker means success is reported once; a repeat call falls
                    // through to the dialtest check.
                    omg.ScpDeleteFile("/tmp/", "dialtest.done");
                    result = "successfull";
                } else {
                    if (omg.ScpGetFileSize("/tmp/", "dialtest") >= 0) {
                        result = "wait for call";
                    }
                }
            }
            catch (Exception ex) {
                // Errors from the SCP calls propagate, and in that case nothing is written to the
                // pipeline.
                throw ex;
            }
            WriteObject(result);
        }
    }
}
