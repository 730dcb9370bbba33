/*
 * Finds boxes on the local network by UDP broadcast. It writes either serial-number/IP pairs or,
 * with -FullInfo, one BoxInfo per box filled by four follow-up UDP commands. ProcessRecord owns
 * the shared static Omg.g_udpClient for the whole call: it closes any leftover client, opens a
 * fresh broadcast-enabled one, and builds a discovery Omg whose list holds the boxes that
 * answered. The finally block closes the client again so nothing stays bound afterwards.
 * Exceptions are printed to the console's error stream rather than raised as PowerShell errors.
 */
using System;
using System.Management.Automation;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using ZendaBex;
using TalvoBex;

namespace OmgPowerShell
{
  [Cmdlet(VerbsCommon.Get, "OmAllBoxes")]
  public class GetOmAllBoxes : PSCmdlet
  {
    /// <summary>
    /// Only an explicit true makes FullInfo report true, so both null and false select the short
    /// output.
    /// </summary>
    private bool? _FullInfo = null;

    [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true,
        HelpMessage = "If true return values contains serialcode, serialnumber, ip address and version (default false, serialnumber and ip address only).")]
    [ValidateNotNullOrEmpty]
    public SwitchParameter FullInfo
    {
      get { return (_FullInfo == true); }
      set { _FullInfo = value; }
    }

    protected override void ProcessRecord( )
    {
      // Reads the session variable OmgBroadcastAddress, falling back to the library default; a
      // non-string value becomes null through the as cast.
      ZendaBex.Omg.BroadcastAddress = GetVariableValue("OmgBroadcastAddress", ZendaBex.Omg.DefaultBroadcastAddress) as string;

      // A client left open by an earlier run would still hold the endpoint, so it is closed before
      // a new one binds to it.
      if (ZendaBex.Omg.g_udpClient != null)
      {
        ZendaBex.Omg.g_udpClient.Close();
        ZendaBex.Omg.g_udpClient = null;
      }

      try
      {

        ZendaBex.Omg.g_udpClient = new UdpClient(ZendaBex.Omg.g_udpEndpoint);
        ZendaBex.Omg.g_udpClient.EnableBroadcast = true;

        Omg omg = new Omg("00000",                                                                                // Serial   String
                          null,                                                                               // Host     String
                          null,                                                                               // User     String
                          null,                                                                               // Password String
                          "#",                                                                                // Prompt   String
                          5000,                                                                               // Timeout  uint
                          null,
                          null,
                          null,
                          true);

        // The answering boxes in omg.list are read below whichever way this wait turns out.
        if (!omg.Wait5secsForIpAddress(omg.Timeout))
          omg.Close();

        if ((bool)FullInfo == false)
        {
          NameValueList l = new NameValueList();
          foreach (Omg oi in omg.list)
            l.Add(new NameValue(oi.OmgSerialNumber, oi.OmgIpAddress));

          WriteObject(l.ToArray());
        }
        else
        {
          BoxInfoList l = new BoxInfoList();
          foreach (Omg oi in omg.list)
          {
            BoxInfo n = new BoxInfo { IPAddress = oi.OmgIpAddress, SerialNumber = oi.OmgSerialNumber };
            // Each box's follow-up queries use the shorter timeout of 500 instead of 5000, so a
            // silent box holds up the loop for less time.
            oi.Timeout = 500;
            n.Name = oi.DoCmdUdp("hostname");
            n.SerialCode = oi.DoCmdUdp("licinfo -t string -n SerialCode");
            n.Version = oi.DoCmdUdp("cat /usr/version");
            n.Channels = oi.DoCmdUdp("env | grep 'CHANNELS'");

            l.Add(n);
          }

          WriteObject(l.ToArray());
        }
        omg.Close();
        return;
      }
      catch (Exception ex)
      {
        Console.Error.Write(ex.ToString());
        return;
      }
      finally
      {
        if (ZendaBex.Omg.g_udpClient != null)
        {
          ZendaBex.Omg.g_udpClient.Close();
          ZendaBex.Omg.g_udpClient = null;
        }
      }
    }
  }
}
