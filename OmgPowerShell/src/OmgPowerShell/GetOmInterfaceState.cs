/*
 * Reports the state of each ISDN D-channel interface on the box as InterfaceState objects. Without
 * PreferSSH the whole job is delegated to InterfaceState.GetInterfaceStates. Otherwise the box's
 * config.cfg is copied over SCP into a local temp file and parsed to find the channels, their ILID
 * slot, index and type. Each enabled channel's state is then built from the L2State files in /tmp
 * plus a checkl1 command. The temp file is deleted in the finally block on every exit path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using TalvoBex;
using ZendaBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmInterfaceState")]
  public class GetOmInterfaceState : OmgGetCmdlet
  {
    /// <summary>
    /// Replaced on both paths, so no entries from an earlier Run carry over into the output.
    /// </summary>
    List<InterfaceState> retArray = new List<InterfaceState>();
    /// <summary>
    /// Static, so every instance shares this one target for the error codes the getString and
    /// getBool calls write.
    /// </summary>
    private static int   iErr     = 0;

    public override void Run( )
    {
      InterfaceState intf;

      if (!PreferSSH)
      {
        retArray = ZendaBex.InterfaceState.GetInterfaceStates(omg);

        WriteObject(retArray.ToArray());
        return;        
      }
      else
      {
        retArray = new List<InterfaceState>();
        string ilidSlot, ilidIndex, ilidType, l2state, l1state;
        string intfType = "";
        string intfIndex = "";
        string[]   tmpDirContent = null;
        string l2stateStr;

        // Local destination for the downloaded config; the finally block below removes it.
        string tmpCfg = SafeFileStream.GetTempFile("omg");
        try
        {
          omg.ScpDownloadFile("/data/", "config.cfg", tmpCfg, true);

          foam_cswrapper.CsFoamDataUnit cfgData = new foam_cswrapper.CsFoamDataUnit(true);
          cfgData.readData(tmpCfg);
          if (cfgData.isData())
          {
            foam_cswrapper.CsFoamDataUnit channelDataUnit = new foam_cswrapper.CsFoamDataUnit();
            // The D-channel count picks the default type: 1 or 4 gives "S0", 2 gives "S2M", any
            // other count leaves it empty.
            Int32 iChannelCount = cfgData.getMemberCount("Box.DChannel");
            if ((iChannelCount == 1) || (iChannelCount == 4))
              intfType = "S0";
            if (iChannelCount == 2)
              intfType = "S2M";

            // The /tmp listing is read once and searched again for each channel; if it is null, no
            // channels are reported.
            tmpDirContent = omg.ScpGetDirectoryContent("/tmp/");
            if (tmpDirContent != null)
            {
              int tmpLength = tmpDirContent.Length;
              for (Int32 tmpLoop = 0; tmpLoop < iChannelCount; tmpLoop++)
              {
                // Channel positions 0 to 3 map to default indexes "a" to "d"; a fifth or later
                // channel defaults to "?".
                switch (tmpLoop)
                {
                  case 0: intfIndex = "a"; break;
                  case 1: intfIndex = "b"; break;
                  case 2: intfIndex = "c"; break;
                  case 3: intfIndex = "d"; break;
                  default: intfIndex = "?"; break;
                }

                if ((cfgData.getSubUnit("Box.DChannel", tmpLoop, ref channelDataUnit)))
                {
                  // Config values override the defaults, so the third channel with no IlidSlot or
                  // IlidIndex becomes "1.c".
                  ilidSlot = channelDataUnit.getString("IlidSlot", "1", ref iErr, 0);
                  ilidIndex = channelDataUnit.getString("IlidIndex", intfIndex, ref iErr, 0);
                  ilidType = channelDataUnit.getString("IlidType", intfType, ref iErr, 0);

                  bool enabled = channelDataUnit.getBool("CfgValid", false, ref iErr, 0);

                  // Configured type names are translated for output: "S2M" becomes "PRI" and "S0"
                  // becomes "BRI".
                  if (ilidType == "S2M")
                    ilidType = "PRI";
                  if (ilidType == "S0")
                    ilidType = "BRI";

                  List<string> channels = null;
                  try
                  {
                    // The last output line is dropped, so three returned lines yield two channels;
                    // a null or empty result leaves channels null.
                    List<string> cres = omg.DoCmd(String.Format("getchannels -e -b -c {0}.{1}", ilidSlot, ilidIndex));
                    try
                    {
                      if (cres.Count > 0)
                      {
                        channels = new List<string>(cres);
                        channels.RemoveAt(channels.Count - 1);
                      }
                    }
                    catch
                    { }
                  }
                  catch (Exception cex)
                  {
                    throw cex;
                  }

                  // A channel whose CfgValid is false is reported as "disabled" without any /tmp
                  // or checkl1 lookup.
                  if (!enabled)
                  {
                    intf = new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), "disabled")
                    {
                      Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex),
                      IlidType = ilidType,
                      Channels = channels
                    };
                    retArray.Add(intf);
                  }
                  else
                  {
                    bool gotL2 = false;
                    // Every file starting with L2State-<slot>.<index>-D- adds its own entry, so
                    // two matching files give two entries for one channel.
                    for (int tmpIdx = 0; tmpIdx < tmpLength; tmpIdx++)
                    {
                      if (tmpDirContent[tmpIdx].StartsWith(String.Format("L2State-{0}.{1}-D-", ilidSlot, ilidIndex)))
                      {
                        gotL2 = true;
                        l1state = "L1DN";
                        // L1 counts as up only when some checkl1 output line contains "Layer1
                        // activated".
                        List<string> res = omg.DoCmd(String.Format("checkl1 /dev/ilid {0}.{1}/D", ilidSlot, ilidIndex));
                        foreach (string s in res)
                        {
                          if (s.Contains("Layer1 activated"))
                            l1state = "L1UP";
                        }

                        l2state = omg.ScpReadTextFile("/tmp/", tmpDirContent[tmpIdx], true);
                        if (!String.IsNullOrEmpty(l2state))
                        {
                          WriteVerbose(String.Format("Layer 2 state of interface {0}.{1}: {2}", ilidSlot, ilidIndex, l2state));
                          // L2UP needs both L1UP and one of the two established states in the
                          // file; the state string joins both parts, for example "L1UPL2UP" or
                          // "L1DNL2DN".
                          if (l2state.Contains("MULTIPLE_FRAME_ESTABLISHED") || l2state.Contains("TIMER_RECOVERY"))
                            if (l1state.Equals("L1UP"))
                              l2stateStr = "L2UP";
                            else
                              l2stateStr = "L2DN";
                          else
                            l2stateStr = "L2DN";

                          intf = new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), "" + l1state + l2stateStr)
                          {
                            Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex),
                            IlidType = ilidType,
                            Channels = channels
                          };
                          retArray.Add(intf);
                        }
                        else
                          WriteVerbose(String.Format("File '/tmp/{0}' empty or not found", tmpDirContent[tmpIdx]));
                      }
                    }
                    // A channel with no matching L2State file is reported as "IDLE". A matching
                    // but empty file sets gotL2 without adding an entry, so that channel appears
                    // nowhere in the output.
                    if (!gotL2)
                    {
                      intf = new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), "IDLE")
                      {
                        Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex),
                        IlidType = ilidType,
                        Channels = channels
                      };
                      retArray.Add(intf);
                    }
                  }
                }
              }
            }
          }

          // When the config holds no data, this writes an empty array.
          WriteObject(retArray.ToArray());
          return;
        }
        catch (Exception ex)
        {
          throw ex;
        }
        finally
        {
          if (!String.IsNullOrEmpty(tmpCfg) && File.Exists(tmpCfg))
            File.Delete(tmpCfg);
        }
      }
    }
  }
}
