/*
 * Builds one InterfaceState per configured D-channel interface. For interfaces whose layer 2 state
 * is known, it also attaches one state per B-channel and counts the channels that are in a call.
 * Without PreferSSH, the adapter's GetChannelStates does all of this. Otherwise Run downloads the
 * box configuration over SCP into a temp file and reads its Box.DChannel entries. It then lists
 * /tmp on the box, reads the L2State and BChannelState files found there, and runs getchannels and
 * checkl1 on the box for each interface. The temp file is deleted in the finally block whether or
 * not a step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using TalvoBex;
using ZendaBex;

namespace OmgPowerShell
{
  /// <summary>
  /// Reports each interface's state along with per-B-channel states and a count of calls in
  /// progress.
  /// </summary>
  [Cmdlet(VerbsCommon.Get, "OmInterfaceCallState")]
  public class GetOmInterfaceCallState : OmgGetCmdlet
  {
    /// <summary>
    /// Reassigned at the start of both branches of Run, so entries from an earlier run are not
    /// carried over.
    /// </summary>
    List<InterfaceState> retArray = new List<InterfaceState>();
    /// <summary>
    /// Receives the error code from every config lookup; because it is static, it is shared by all
    /// instances of this cmdlet.
    /// </summary>
    private static int   iErr     = 0;

    public override void Run( )
    {
      if (!PreferSSH)
      {
        retArray = InterfaceState.ChannelState.GetChannelStates(omg);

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

        // The temp path is taken before the try so that the finally block can delete the
        // downloaded config even when the download or parsing throws.
        string tmpCfg = SafeFileStream.GetTempFile("omg");
        try
        {
          omg.ScpDownloadFile("/data/", "config.cfg", tmpCfg, true);

          foam_cswrapper.CsFoamDataUnit cfgData = new foam_cswrapper.CsFoamDataUnit(true);
          cfgData.readData(tmpCfg);
          if (cfgData.isData())
          {
            foam_cswrapper.CsFoamDataUnit channelDataUnit = new foam_cswrapper.CsFoamDataUnit();
            // Example: two Box.DChannel members give default type S2M and indexes a and b, so the
            // interfaces come out as 1.a-PRI and 1.b-PRI unless the config names slot, index or
            // type itself.
            int iChannelCount = cfgData.getMemberCount("Box.DChannel");
            if ((iChannelCount == 1) || (iChannelCount == 4))
              intfType = "S0";
            if (iChannelCount == 2)
              intfType = "S2M";

            // With no /tmp listing the result is empty, because states come from the files there.
            tmpDirContent = omg.ScpGetDirectoryContent("/tmp/");
            if (tmpDirContent != null)
            {
              // Read once here, this length bounds both scans of the /tmp listing for every
              // interface.
              int tmpLength = tmpDirContent.Length;
              for (int tmpLoop = 0; tmpLoop < iChannelCount; tmpLoop++)
              {
                switch (tmpLoop)
                {
                  case 0: intfIndex = "a"; break;
                  case 1: intfIndex = "b"; break;
                  case 2: intfIndex = "c"; break;
                  case 3: intfIndex = "d"; break;
                  default: intfIndex = "?"; break;
                }

                // A member that getSubUnit cannot read is skipped and adds no entry.
                if ((cfgData.getSubUnit("Box.DChannel", tmpLoop, ref channelDataUnit)))
                {
                  ilidSlot = channelDataUnit.getString("IlidSlot", "1", ref iErr, 0);
                  ilidIndex = channelDataUnit.getString("IlidIndex", intfIndex, ref iErr, 0);
                  ilidType = channelDataUnit.getString("IlidType", intfType, ref iErr, 0);

                  // A missing CfgValid reads as false, so such an interface is reported as
                  // disabled.
                  bool enabled = channelDataUnit.getBool("CfgValid", false, ref iErr, 0);

                  if (ilidType == "S2M")
                    ilidType = "PRI";
                  if (ilidType == "S0")
                    ilidType = "BRI";

                  List<string> channels = null;
                  try
                  {
                    // getchannels runs for every readable interface, disabled ones included, so
                    // each entry carries its channel list.
                    List<string> cres = omg.DoCmd(String.Format("getchannels -e -b -c {0}.{1}", ilidSlot, ilidIndex));
                    try
                    {
                      // If cres is null, the empty catch swallows the resulting exception and
                      // channels stays null; the copy leaves the reply list itself intact when its
                      // last line is removed.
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
                    // A failure of DoCmd itself ends Run; the finally block still removes the temp
                    // file.
                    throw cex;
                  }

                  if (!enabled)
                  {
                    retArray.Add(new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), "disabled")
                                 {
                                   Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex),
                                   IlidType = ilidType,
                                   Channels = channels
                                 });
                    // Disabled interfaces get no channel states.
                    continue;
                  }

                  InterfaceState intf = null;
                  bool gotL2 = false;
                  // Only the last L2 state file with content sets intf; empty files leave it null.
                  for (int tmpIdx = 0; tmpIdx < tmpLength; tmpIdx++)
                  {
                    // Matches this interface's D-channel L2 files, for example the prefix
                    // "L2State-1.a-D-" for slot 1 index a; checkl1 runs once per matching file.
                    if (tmpDirContent[tmpIdx].StartsWith(String.Format("L2State-{0}.{1}-D-", ilidSlot, ilidIndex)))
                    {
                      gotL2 = true;
                      l1state = "L1DN";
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
                        // Example: a file containing MULTIPLE_FRAME_ESTABLISHED, with checkl1
                        // printing "Layer1 activated", gives L1UPL2UP; the same file without that
                        // line gives L1DNL2DN.
                        if (l2state.Contains("MULTIPLE_FRAME_ESTABLISHED") || l2state.Contains("TIMER_RECOVERY"))
                          if (l1state.Equals("L1UP"))
                            l2stateStr = "L2UP";
                          else
                            l2stateStr = "L2DN";
                        else
                          l2stateStr = "L2DN";

                        // Each nonempty file replaces intf, so with several matching files only
                        // the last one's state is kept, and the interface is added only once.
                        intf = new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), l1state + l2stateStr);
                        intf.Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex);
                        intf.IlidType = ilidType;
                        intf.Channels = channels;
                      }
                      else
                        WriteVerbose(String.Format("File '/tmp/{0}' empty or not found", tmpDirContent[tmpIdx]));
                    }
                  }
                  // Without an L2 state file (or with only empty ones) the interface counts as IDLE
                  // and its B-channels are not examined.
                  if (!gotL2 || intf == null)
                  {
                    retArray.Add(new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), "IDLE")
                                 {
                                   Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex),
                                   IlidType = ilidType,
                                   Channels = channels
                                 });                    
                    continue;
                  }
                  else
                  {
                    for (int tmpIdx = 0; tmpIdx < tmpLength; tmpIdx++)
                    {
                      // B-channels 1 to 30 are checked, matching names such as
                      // "BChannelState-1.a-B3-".
                      for (int tmpLoopIndex = 1; tmpLoopIndex <= 30; tmpLoopIndex++)
                      { 
                        // The dash after the channel number keeps B1 from matching the files of
                        // B10 to B19; each file is tested against all 30 prefixes.
                        if (tmpDirContent[tmpIdx].StartsWith(String.Format("BChannelState-{0}.{1}-B{2}-", ilidSlot, ilidIndex, tmpLoopIndex.ToString())))
                        {
                          string tmpStr = omg.ScpReadTextFile("/tmp/", tmpDirContent[tmpIdx], true);

                          if (!String.IsNullOrEmpty(tmpStr))
                          {
                            WriteVerbose(tmpStr);
                            // The content is split into " --" options, and each option is split on
                            // '=' and quotes; only a two-part "error" option is used.
                            string[] tmpStrArray = tmpStr.Split(new string[] { " --" }, StringSplitOptions.RemoveEmptyEntries);
                            // Example: 'x --error="connected"' splits into 'x' and
                            // 'error="connected"', and the latter into 'error' and 'connected',
                            // which becomes the channel state and counts as a call; an option at
                            // the very start keeps its leading "--" and never matches.
                            foreach (string tmpStrSplitResult in tmpStrArray)
                            {
                              string[]tmpSplitTest = tmpStrSplitResult.Split(new Char[] { '=', '\"' }, StringSplitOptions.RemoveEmptyEntries);
                              // The name test is case-insensitive; a value that itself contains
                              // '=' or a quote splits into more than two parts and is ignored.
                              if ((tmpSplitTest.Length == 2) && (tmpSplitTest[0].ToLower().CompareTo("error") == 0) && (intf != null))
                              {
                                // The channel number is written with two digits, so B3 becomes
                                // "B03".
                                InterfaceState.ChannelState channelState = new InterfaceState.ChannelState(String.Format("{0}.{1}-{2}-B{3}", ilidSlot, ilidIndex, ilidType, tmpLoopIndex.ToString("00")), tmpSplitTest[1]);
                                // ChannelStates is created on the first matching channel, so an
                                // interface with no usable BChannelState file keeps it null and
                                // its CallCount is not incremented.
                                if (intf.ChannelStates == null)
                                  intf.ChannelStates = new List<InterfaceState.ChannelState>();
                                intf.ChannelStates.Add(channelState);
                                // A channel counts as in a call unless its state is "stopped" or
                                // contains "disconnect" or "end_of_".
                                if ((tmpSplitTest[1].ToLower().CompareTo("stopped") != 0) &&
                                    (!tmpSplitTest[1].ToLower().Contains("disconnect")) &&
                                    (!tmpSplitTest[1].ToLower().Contains("end_of_")))
                                  intf.CallCount++;
                              }
                            }
                          }
                          else
                            WriteVerbose(String.Format("File '/tmp/{0}' empty or not found", tmpDirContent[tmpIdx]));
                        }
                      }
                    }
                    // Only enabled interfaces with a nonempty L2 state reach this point, and each
                    // is added once after all of its B-channel files are read.
                    retArray.Add(intf);
                  }
                }
              }
            }
          }

          WriteObject(retArray.ToArray());
          return;
        }
        catch (Exception ex)
        {
          throw ex;
        }
        finally
        {
          // Runs after a successful write as well as after any exception.
          if (!String.IsNullOrEmpty(tmpCfg) && File.Exists(tmpCfg))
            File.Delete(tmpCfg);
        }
      }
    }
  }
}
