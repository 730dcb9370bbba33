/*
 * Downloads the unit's config.cfg over SCP into a local temp file, parses it into a data unit, and
 * writes selected VoIP settings to the pipeline as one array of name/value pairs. Boolean settings
 * are reported as "on"/"off", the packet time as a number, and string settings as stored. The two
 * codec records are folded into a short letter string. If the parsed unit holds no data, the empty
 * list is still written. The temp file is deleted in the finally block whether or not reading
 * succeeds.
 */
using System;
using System.IO;

using System.Management.Automation;
using System.Collections.Generic;
using TalvoBex;
using ZendaBex;
using foam_cswrapper;

namespace OmgPowerShell
{
	/// <summary>
	/// Cmdlet Get CurrentOmVoipConfiguration
	/// </summary>
	[CmdletAttribute(VerbsCommon.Get, "OmVoipConfiguration")]
	public class GetOmVoipConfiguration : OmgCmdlet
	{
		/// <summary>
		/// Passed by reference to every getter below; because it is static, all invocations of the
		/// cmdlet share this one field.
		/// </summary>
		private static int iErr = 0;
		
		/// <summary>
		/// Get OmVoipConfiguration
		/// </summary>
		public override void Run()
		{
			List<NameValue> Data=new NameValueList();
			CsFoamDataUnit cur_unit = new CsFoamDataUnit();
			// The path is obtained before the try block so that the finally block can delete the
			// file even when the download or parsing throws.
			string LocalConfigFile = TalvoBex.SafeFileStream.GetTempFile("omg");

			try
			{				
	            omg.ScpDownloadFile("/data/", "config.cfg", LocalConfigFile, true);
								
				CsFoamDataUnit boxUnit = new CsFoamDataUnit(true);
				boxUnit.readData(LocalConfigFile);
				
				// When the file yields no data, no pairs are added and the empty array is written
				// below.
				if (boxUnit.isData() == true){
					string sVal1;
					
					bool bVad=boxUnit.getBool("Box.VoiceActivityDectection", false, ref iErr);
					Data.Add(new NameValue("VAD",bVad ? "on" : "off"));
					
					// The second argument is the value reported when the key is absent, so a
					// missing packet time shows as "50".
					ushort uPacketTime=boxUnit.getUShort("Box.VoipPacketTime", 50, ref iErr);
					Data.Add(new NameValue("PacketTime",uPacketTime.ToString()));

                    bool bEchoCanceller = boxUnit.getBool("Box.VoipEchoCanceller", false, ref iErr);
                    Data.Add(new NameValue("EchoCanceller", bEchoCanceller ? "on" : "off"));

                    sVal1 = boxUnit.getString("Box.earlyMedia", "unknown", ref iErr);
                    Data.Add(new NameValue("EarlyMedia", sVal1));

                    sVal1 = boxUnit.getString("Box.earlyProgress", "unknown", ref iErr);
                    Data.Add(new NameValue("EarlyProgress", sVal1));

                    sVal1 = boxUnit.getString("Box.SipSupportSRTP", "unknown", ref iErr);
                    Data.Add(new NameValue("SRTP", sVal1));

					// Codecs are reported only when exactly two records exist. Each active record
					// adds "a" for pcma/8000 or "u" for pcmu/8000, in record order. For example,
					// record 0 active pcmu and record 1 active pcma gives "ua". If record 1 is
					// inactive, the result is "u", and if both are inactive it is "". Any other
					// codec string adds nothing.
					if (boxUnit.getMemberCount("Box.Codecs") == 2){
						System.Text.StringBuilder sb=new System.Text.StringBuilder();
						
						// The same cur_unit object is reused for record 0 and record 1, so each
						// lookup overwrites what the previous one filled in.
						if (boxUnit.getSubUnit("Box.Codecs", 0, ref cur_unit)){
							bool bActive=cur_unit.getBool("Active", false, ref iErr);
							if (bActive){
			                    string sVal = cur_unit.getString("Codec", "", ref iErr);
			                    if (sVal == "pcma/8000") {sb.Append("a");}
			                    if (sVal == "pcmu/8000") {sb.Append("u");}
							}							
						}
						if (boxUnit.getSubUnit("Box.Codecs", 1, ref cur_unit)){
							bool bActive=cur_unit.getBool("Active", false, ref iErr);
							if (bActive){
			                    string sVal = cur_unit.getString("Codec", "", ref iErr);
			                    if (sVal == "pcma/8000") {sb.Append("a");}
			                    if (sVal == "pcmu/8000") {sb.Append("u");}
							}							
						}

                        Data.Add(new NameValue("Codecs", sb.ToString()));
					}
				}
				
				// All pairs go out as a single array object rather than one pipeline item per
				// pair.
				WriteObject(Data.ToArray());
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!string.IsNullOrEmpty(LocalConfigFile) && File.Exists(LocalConfigFile))
				{
					File.Delete(LocalConfigFile);
				}
			}
		}
	}
}
