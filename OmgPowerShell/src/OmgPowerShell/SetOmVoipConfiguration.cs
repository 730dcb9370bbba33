/*
 * Downloads config.cfg from the unit, applies only the parameters that were supplied, and then
 * uploads both the edited config.cfg and a config.lua generated from the same in-memory data. Each
 * file is replaced in four steps: write a .tmp copy, delete the old .bak, rename the live file to
 * .bak, then rename the .tmp copy to the live name. This keeps the prior version as a backup. If
 * the parsed file has no data, nothing is changed or uploaded. The data unit is disposed and the
 * temp file is deleted in the finally block.
 */
using System;
using System.IO;

using System.Management.Automation;
using TalvoBex;
using ZendaBex;
using foam_cswrapper;

namespace OmgPowerShell
{
	/// <summary>
	/// Cmdlet Set CurrentOmVoipConfiguration
	/// </summary>
	[CmdletAttribute(VerbsCommon.Set, "OmVoipConfiguration")]
	public class SetOmVoipConfiguration : OmgCmdlet
	{       
		#region Parameters

        /// <summary>
        /// A null value means the setting is left unchanged. ValidateSet limits any supplied value
        /// to the listed strings.
        /// </summary>
        private string _Vad;
        /// <summary>
        /// VAD (on|off) argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Voice activity detection (on | off).")]
        [ValidateSet("on", "off")]
        [ValidateNotNullOrEmpty]
        public string Vad
        {
            get { return _Vad; }
            set { _Vad = value; }
        }

        /// <summary>
        /// Because ValidateSet allows only the listed numbers, ushort.Parse in Run cannot fail on
        /// this value.
        /// </summary>
        private string _PacketTime;
        /// <summary>
        /// PacketTime (20|30|40|50|60) argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Packet size (default=20ms).")]
        [ValidateSet("20", "30", "40", "50", "60")]
        [ValidateNotNullOrEmpty]
        public string PacketTime
        {
            get { return _PacketTime; }
            set { _PacketTime = value; }
        }

        private string _EchoCanceller;
        /// <summary>
        /// EchoCanceller (on|off) argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Echo canceller (on | off).")]
        [ValidateSet("on", "off")]
        [ValidateNotNullOrEmpty]
        public string EchoCanceller
        {
            get { return _EchoCanceller; }
            set { _EchoCanceller = value; }
        }

        private string _EarlyMedia;
        /// <summary>
        /// earlyMedia (on|off) argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Early media (on | off).")]
        [ValidateSet("on", "off")]
        [ValidateNotNullOrEmpty]
        public string EarlyMedia
        {
            get { return _EarlyMedia; }
            set { _EarlyMedia = value; }
        }

        private string _EarlyProgress;
        /// <summary>
        /// earlyProgress (on|off) argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Early progress before ISDN setup (on | off).")]
        [ValidateSet("on", "off")]
        [ValidateNotNullOrEmpty]
        public string EarlyProgress
        {
            get { return _EarlyProgress; }
            set { _EarlyProgress = value; }
        }

        private string _Srtp;
        /// <summary>
        /// Srtp (supported|disabled|required) argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "SRTP (supported | disabled | required).")]
        [ValidateSet("supported", "disabled", "required")]
        [ValidateNotNullOrEmpty]
        public string Srtp
        {
            get { return _Srtp; }
            set { _Srtp = value; }
        }

        private string _G711Codecs;
        /// <summary>
        /// G.711 codec argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "G.711 codescs (a | u | au | ua).")]
        [ValidateSet("a", "u", "au", "ua")]
        [ValidateNotNullOrEmpty]
        public string G711Codecs
        {
            get { return _G711Codecs; }
            set { _G711Codecs = value; }
        }

        /// <summary>
        /// The first letter sets codec record 0 and the optional second letter sets record 1.
        /// </summary>
        private string _Codecs;
        /// <summary>
        /// G.711 codec argument to set
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Codecs alaw, law, both (a | u | au | ua).")]
        [ValidateSet("a", "u", "au", "ua")]
        [ValidateNotNullOrEmpty]
        public string Codecs
        {
            get { return _Codecs; }
            set { _Codecs = value; }
        }

		#endregion
		
		// helper: set a G.711 codec
        private static void setCodec(CsFoamDataUnit myFDU, int idx, string codec, bool active) 
        {        	
            // Fills codec record idx under Box.Codecs. Code "a" maps to pcma/8000 with payload 8,
            // and any other code maps to pcmu/8000 with payload 0. If the record is missing,
            // nothing is written. The sub-unit is disposed in either case.
            CsFoamDataUnit subUnit = new CsFoamDataUnit();
            if (myFDU.getSubUnit("Box.Codecs", idx, ref subUnit)) {            	
                subUnit.setBool("Active", active);
                subUnit.setString("Codec", codec == "a" ? "pcma/8000" : "pcmu/8000");
                subUnit.setString("Name", codec == "a" ? "G.711a (a-law)" : "G.711u (u-law)");
                subUnit.setShort("PayLoad", codec == "a" ? (short)8 : (short)0);
            }
            subUnit.Dispose();
        }
                
		
		/// <summary>
		/// Set OmVoipConfiguration
		/// </summary>
		public override void Run()
		{						
            // Created before the try block so that the finally block can remove the file on any
            // failure.
            string tmpConfigFile = TalvoBex.SafeFileStream.GetTempFile("omg");
            // Starts as null so that the finally block disposes it only if it was actually
            // created.
            CsFoamDataUnit boxUnit = null;
            try
			{
				// download config.cfg
				omg.ScpDownloadFile("/data/", "config.cfg", tmpConfigFile, true);
								
				boxUnit = new CsFoamDataUnit(true);
				boxUnit.readData(tmpConfigFile);
				
				if (boxUnit.isData() == true){
                	
					// set specified values
                    if (Identity != null){
                    	WriteVerbose(string.Format("Identity: {0} ", Identity));
                    }
					if (_Vad != null){
						WriteVerbose(string.Format("Vad: {0} ", _Vad));
						// "on" maps to true and anything else to false; ValidateSet allows only
						// "on" or "off".
						boxUnit.setBool("Box.VoiceActivityDectection", (_Vad  == "on"));
					}
					if (_PacketTime != null){
						WriteVerbose(string.Format("PacketTime: {0} ", _PacketTime));
						boxUnit.setUShort("Box.VoipPacketTime", ushort.Parse(_PacketTime));
					}
                    if (_EchoCanceller != null)
                    {
                    	WriteVerbose(string.Format("EchoCanceller: {0} ", _EchoCanceller));
                        boxUnit.setBool("Box.VoipEchoCanceller", (_EchoCanceller == "on"));
                    }                    
                    if (_EarlyMedia != null)
                    {
                    	WriteVerbose(string.Format("EarlyMedia: {0} ", _EarlyMedia));
                        // String settings are stored verbatim, so the value stored is exactly the
                        // validated parameter text.
                        boxUnit.setString("Box.earlyMedia", _EarlyMedia);
                    }
                    if (_EarlyProgress != null)
                    {
                    	WriteVerbose(string.Format("EarlyProgress: {0} ", _EarlyProgress));
                        boxUnit.setString("Box.earlyProgress", _EarlyProgress);
                    }
                    if (_Srtp != null)
                    {
                    	WriteVerbose(string.Format("Srtp: {0} ", _Srtp));
                        boxUnit.setString("Box.SipSupportSRTP", _Srtp);
                    }                    
                    if (_G711Codecs != null)
                    {
                    	WriteVerbose(string.Format("G711Codecs: {0} ", _G711Codecs));                    	
                    }
                    if (_Codecs != null)
                    {
                    	WriteVerbose(string.Format("Codecs: {0} ", _Codecs));                    	
                        // The codecs are changed only when exactly two records exist; otherwise a
                        // warning is written and the records stay as they are.
                        if (boxUnit.getMemberCount("Box.Codecs") == 2) {
                            if (_Codecs.Substring(0, 1) == "a") {
                            	WriteVerbose("Set Codec 1 to a-Law");
                                setCodec(boxUnit, 0, "a", true);
                            } else if (_Codecs.Substring(0, 1) == "u") {
                            	WriteVerbose("Set Codec 1 to u-Law");
                                setCodec(boxUnit, 0, "u", true);
                            }
                            // Example: "au" sets record 0 to active a-law and record 1 to active
                            // u-law. A single letter such as "u" sets record 0 to active u-law,
                            // and the else branch rewrites record 1 as inactive a-law, so the two
                            // records always hold different laws.
                            if (_Codecs.Length == 2) {
                        	    if (_Codecs.Substring(1, 1) == "a") {
                            		WriteVerbose("Set Codec 2 to a-Law");
                                    setCodec(boxUnit, 1, "a", true);
                                } else if (_Codecs.Substring(1, 1) == "u") {
                            		WriteVerbose("Set Codec 2 to u-Law");
                                    setCodec(boxUnit, 1, "u", true);
                                }
                            } else {
                            	// deactivate
                            	setCodec(boxUnit, 1, (_Codecs.Substring(0, 1) == "a" ? "u" : "a"), false);
                            }
                        } else {
                    	    WriteWarning("config.cfg does not contain two G.711 codec records!");
                        }
                    }
                    
                    // write config.cfg back
                    boxUnit.writeData(tmpConfigFile);
                    // The live file is renamed only after the new copy is uploaded. If the upload
                    // throws, config.cfg on the unit is left as it was.
                    omg.ScpUploadFile("/data/", "config.cfg.tmp", tmpConfigFile);
                    omg.ScpDeleteFile("/data/", "config.cfg.bak");
                    omg.ScpRenameFile("/data/", "config.cfg", "config.cfg.bak");
                    omg.ScpRenameFile("/data/", "config.cfg.tmp", "config.cfg");

                    // generate config.lua from boxUnit
			        Cfg2Lua conv = new Cfg2Lua();
			        conv.SaveFoamAsLua(boxUnit, 0);			 
			        Byte[] byteArray = conv.luaBytes();
			        // write config.lua back
                    omg.ScpWriteBinFile("/data/", "config.lua.tmp", byteArray);
                    omg.ScpDeleteFile("/data/", "config.lua.bak");
                    omg.ScpRenameFile("/data/", "config.lua", "config.lua.bak");
                    omg.ScpRenameFile("/data/", "config.lua.tmp", "config.lua");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (boxUnit != null)
				{
					// Disposed here so that the data unit is released even when a download, parse
					// or upload step throws.
					boxUnit.Dispose();
				}
				if(!string.IsNullOrEmpty(tmpConfigFile) && File.Exists(tmpConfigFile))
				{
					File.Delete(tmpConfigFile);
				}
			}
		}
	}
}
