/*
 * Places a SIP test call over UDP to the gateway and writes a short result text. Run binds a local
 * endpoint, asks omg for the gateway's external address and port, sends an INVITE with a fixed
 * audio SDP offer, and polls for up to about 30 seconds. The two static event handlers answer
 * incoming requests and responses. They report back through the static fields stop, gotResponse
 * and testCallResult, which Run resets before each call.
 */
#region

using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using OmgPowerShell;
using ZendaBex;
using Independentsoft.Sip;
using Independentsoft.Sip.Sdp;
using System.Threading;
using System.Net;
using System.Net.Sockets;

#endregion

namespace OmgPowerShell
{
    [Cmdlet(VerbsDiagnostic.Test, "OmOutboundCall")]
    public class TestOmOutboundCall : OmgCmdlet
    {
        /// <summary>
        /// Static so the static handlers can reach the client and the INVITE transaction. Every Run
        /// replaces them.
        /// </summary>
        private static SipClient client;
        private static RequestResponse inviteRequestResponse;
        private static bool stop = false;
        private static bool gotResponse = false;
        private static string testCallResult;

        private string _TargetNumber, _LocalIp;
        /// <summary>
        /// Defaults to "0", which becomes sip:0 as the caller part of the From address.
        /// </summary>
        private string _CallerNumber = "0";

        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Target phone number.")]
        [ValidateNotNullOrEmpty]
        public string TargetNumber
        {
            get { return _TargetNumber; }
            set { _TargetNumber = value; }
        }

        [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Caller number (optional).")]
        [ValidateNotNullOrEmpty]
        public string CallerNumber
        {
            get { return _CallerNumber; }
            set { _CallerNumber = value; }
        }

        [Parameter(Position = 3, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Local IPv4-Address to bind the local SIP endpoint to. (Not optional if client has more than 1 IPv4 Address).")]
        [ValidateNotNullOrEmpty]
        public string LocalIp
        {
            get { return _LocalIp; }
            set { _LocalIp = value; }
        }
        public override void Run()
        {
            client = new SipClient();
            client.ReceiveRequest += new ReceiveRequestEventHandler(OnReceiveRequest);
            client.ReceiveResponse += new ReceiveResponseEventHandler(OnReceiveResponse);
            // This text remains the result when nothing answers before the wait loop gives up.
            testCallResult = "No Connection";

            if(!string.IsNullOrEmpty(_LocalIp))
            {
                System.Net.IPAddress bindIpAddress = null;
                if (System.Net.IPAddress.TryParse(_LocalIp,out bindIpAddress))
                {
                    // Port 0 lets the operating system pick a free local port. An unparseable
                    // LocalIp leaves the endpoint unset, and the DNS lookup below chooses one.
                    client.LocalIPEndPoint = new System.Net.IPEndPoint(bindIpAddress, 0);
                }
            }

            if (client.LocalIPEndPoint == null)
            {
                //set the localIpEndpoint to the first usable local IPv4 address
                IPHostEntry host;
                // Takes the first IPv4 address of the local host. The LocalIp parameter overrides
                // this choice.
                host = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < host.AddressList.GetLength(0); i++)
                {
                    if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        client.LocalIPEndPoint = new IPEndPoint(host.AddressList[i], 0);
                        break;
                    }
                }
            }

            client.Protocol = Independentsoft.Sip.ProtocolType.Udp;

            string receivedExtIp = null;
            string receivedExtPort = null;
            // The remote endpoint comes from the gateway connection's reported external address
            // and port.
            omg.GetUdpConnection(out receivedExtIp, out receivedExtPort);
            int remotePort = 5066; //default SIP Port is 5060
            // TryParse sets remotePort to 0 on failure, so the else branch repeats 5066 instead of
            // using the variable.
            if (Int32.TryParse(receivedExtPort, out remotePort))
            {
                client.RemoteIPEndPoint = new IPEndPoint(IPAddress.Parse(receivedExtIp), remotePort);
            }
            else
            {
                client.RemoteIPEndPoint = new IPEndPoint(IPAddress.Parse(receivedExtIp), 5066);
            }

            client.Timeout = 60000;
            client.Bind();

            SessionDescription sdp = new SessionDescription();
            sdp.Version = 0;

            Owner owner = new Owner();
            owner.Username = "OM-SBA-Tester";
            owner.SessionID = 16264;
            owner.Version = 18299;
            owner.Address = "0.0.0.0";
            sdp.Owner = owner;

            sdp.Name = "SIP Call";

            Connection connection = new Connection();
            connection.Address = "0.0.0.0";
            sdp.Connection = connection;

            Time time = new Time(0, 0);

            sdp.Time.Add(time);

            Media audiomedia = new Media();
            audiomedia.Type = "audio";
            // Payload 0 is PCMU at 8000 Hz and payload 101 is telephone-event, with DTMF events 0
            // to 11 allowed by the fmtp line.
            audiomedia.Port = 25282;
            audiomedia.TransportProtocol = "RTP/AVP";
            audiomedia.MediaFormats.Add("0");
            audiomedia.MediaFormats.Add("101");
            audiomedia.Attributes.Add("rtpmap", "0 pcmu/8000");
            audiomedia.Attributes.Add("rtpmap", "101 telephone-event/8000");
            audiomedia.Attributes.Add("fmtp", "101 0-11");

            sdp.Media.Add(audiomedia);

            stop = false;
            gotResponse = false;
            // A number without a colon gets the sip: scheme, so "0" becomes sip:0. The host part
            // below is the endpoint text, giving sip:0@ followed by the local address and port.
            if(!_CallerNumber.Contains(":"))
            {
                _CallerNumber = "sip:" + _CallerNumber;
            }
            if(!_TargetNumber.Contains(":"))
            {
                _TargetNumber = "sip:" + _TargetNumber;
            }
            inviteRequestResponse = client.Invite(_CallerNumber+"@"+client.LocalIPEndPoint.ToString(), _TargetNumber+"@"+client.RemoteIPEndPoint.ToString(), "sip:Testcall@" + client.LocalIPEndPoint.ToString(), sdp);

            // Polls every 100 ms for up to 300 turns, about 30 s. If no response of any kind has
            // arrived by the turn where cnt drops below 270, about 3 s in, the call is abandoned
            // early.
            int cnt = 300;
            while (!stop && cnt-- > 0)
            {
                if(cnt<270 && !gotResponse) //if we have no response after 3 secs
                    break;
                Thread.Sleep(100);
            }

            // Disconnect runs on every exit from the loop, before the result text is written.
            client.Disconnect();
            WriteObject(testCallResult);
        }

        /// <summary>
        /// An incoming INVITE with SDP gets Trying and then Ringing. An ACK gets OK and ends the
        /// wait with "OK". Any other request is accepted.
        /// </summary>
        private static void OnReceiveRequest(object sender, RequestEventArgs e)
        {
            if (e.Request.Method == SipMethod.Invite && e.Request.SessionDescription != null)
            {
                Independentsoft.Sip.Responses.Trying trying = new Independentsoft.Sip.Responses.Trying();
                client.SendResponse(trying, e.Request);

                Independentsoft.Sip.Responses.Ringing ringing = new Independentsoft.Sip.Responses.Ringing();
                client.SendResponse(ringing, e.Request);
            }
            else if (e.Request.Method == SipMethod.Ack) //received the ACK -> call has succeeded.
            {
                Independentsoft.Sip.Responses.OK okReply = new Independentsoft.Sip.Responses.OK();
                client.SendResponse(okReply, e.Request);
                testCallResult = "OK";
                stop = true;
            }
            else
            {
                client.AcceptRequest(e.Request);
            }
        }

        /// <summary>
        /// Any response sets gotResponse, which keeps the 3 s cutoff in Run from firing. Status 400
        /// and above ends the test with a text such as "Response 486 received.". A 200 is
        /// acknowledged and gives "Testcall succeeded".
        /// </summary>
        private static void OnReceiveResponse(object sender, ResponseEventArgs e)
        {
            gotResponse = true;
            // Codes below 400 other than 200 only set gotResponse and let the wait continue.
            if(e.Response.StatusCode >= 400 && inviteRequestResponse != null)
            {
                client.Ack(inviteRequestResponse);//we have at least to reply the invite, otherwise SBA will resend the error after 32 secs!!!
                testCallResult = string.Format("Response {0} received.",e.Response.StatusCode);
                stop = true; //got an error - stop here.
            }
            else if (e.Response.StatusCode >= 400 && inviteRequestResponse == null)
            {
                testCallResult = string.Format("Response {0} received.", e.Response.StatusCode);
                stop = true; //got an error - stop here.
            }
            if(e.Response.StatusCode == 200)
            {
                client.Ack(e.Response);
                testCallResult = "Testcall succeeded";
                stop = true;
            }
        }
    }
}
