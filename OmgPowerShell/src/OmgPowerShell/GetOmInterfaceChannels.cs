/*
 * Produces one InterfaceState per interface, holding its channel list and a null state. Without
 * PreferSSH, the adapter's GetInterfaces supplies the list and GetBChannels runs on each entry
 * before output. Otherwise Run downloads the box configuration over SCP to a temp file and walks
 * its Box.DChannel members. It asks the box for each interface's channels with getchannels and
 * reads no /tmp state files. The temp file is deleted in the finally block.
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
  /// Lists each configured interface with its B-channels and no state value.
  /// </summary>
  [Cmdlet(VerbsCommon.Get, "OmInterfaceChannels")]
  public class GetOmInterfaceChannels : OmgGetCmdlet
  {
    /// <summary>
    /// Reassigned in both branches of Run, so each run starts from its own list.
    /// </summary>
    List<InterfaceState> retArray = new List<InterfaceState>();
    private static int   iErr     = 0;

    public override void Run( )
    {
      if (!PreferSSH)
      {
        retArray = ZendaBex.InterfaceState.GetInterfaces(omg);
        foreach (InterfaceState intf in retArray)
          InterfaceState.GetBChannels(omg, intf);

        WriteObject(retArray.ToArray());
        return;        
      }
      else
      {
        retArray = new List<InterfaceState>();
        string ilidSlot, ilidIndex, ilidType;
        string intfType = "";
        string intfIndex = "";

        string tmpCfg = SafeFileStream.GetTempFile("omg");
        try
        {
          omg.ScpDownloadFile("/data/", "config.cfg", tmpCfg, true);

          foam_cswrapper.CsFoamDataUnit cfgData = new foam_cswrapper.CsFoamDataUnit(true);
          cfgData.readData(tmpCfg);
          if (cfgData.isData())
          {
            foam_cswrapper.CsFoamDataUnit channelDataUnit = new foam_cswrapper.CsFoamDataUnit();
            // The S0/S2M default is derived from the D-channel count as in GetOmInterfaceState.
            Int32 iChannelCount = cfgData.getMemberCount("Box.DChannel");
            if ((iChannelCount == 1) || (iChannelCount == 4))
              intfType = "S0";
            if (iChannelCount == 2)
              intfType = "S2M";

            // Example: four D-channels give default type S0 and indexes a to d, so with no
            // overrides the entries are 1.a-BRI through 1.d-BRI.
            for (Int32 tmpLoop = 0; tmpLoop < iChannelCount; tmpLoop++)
            {
              switch (tmpLoop)
              {
                case 0: intfIndex = "a"; break;
                case 1: intfIndex = "b"; break;
                case 2: intfIndex = "c"; break;
                case 3: intfIndex = "d"; break;
                default: intfIndex = "?"; break;
              }

              // A member that getSubUnit cannot read adds no entry.
              if ((cfgData.getSubUnit("Box.DChannel", tmpLoop, ref channelDataUnit)))
              {
                ilidSlot = channelDataUnit.getString("IlidSlot", "1", ref iErr, 0);
                ilidIndex = channelDataUnit.getString("IlidIndex", intfIndex, ref iErr, 0);
                ilidType = channelDataUnit.getString("IlidType", intfType, ref iErr, 0);

                if (ilidType == "S2M")
                  ilidType = "PRI";
                if (ilidType == "S0")
                  ilidType = "BRI";

                try
                {
                  // Every readable interface is queried whatever its CfgValid, since the enabled
                  // flag is not read here.
                  List<string> channels = omg.DoCmd(String.Format("getchannels -e -b -c {0}.{1}", ilidSlot, ilidIndex));
                  // A null reply throws inside this try, and the empty catch drops that interface
                  // without failing the run.
                  try
                  {
                    // Interfaces whose getchannels reply is empty are left out of the result.
                    if (channels.Count > 0)
                    {
                      // The trailing output line is removed before the list is stored as Channels.
                      channels.RemoveAt(channels.Count - 1);
                      // The state argument is null because only the channel list is reported.
                      InterfaceState intf = new InterfaceState(String.Format("{0}.{1}-{2}", ilidSlot, ilidIndex, ilidType), null)
                      {
                        Ilid = String.Format("{0}.{1}", ilidSlot, ilidIndex),
                        IlidType = ilidType,
                        Channels = channels
                      };
                      retArray.Add(intf);
                    }
                  }
                  catch
                  { }
                }
                catch (Exception cex)
                {
                  // A failure of DoCmd itself ends Run; the finally block still deletes the temp
                  // file.
                  throw cex;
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
          // Runs after success and after any exception.
          if (!String.IsNullOrEmpty(tmpCfg) && File.Exists(tmpCfg))
            File.Delete(tmpCfg);
        }
      }
    }
  }
}
