// Stands in for the SIP library Independentsoft.Sip (served by no package registry). Only the
// members that OmgPowerShell's Test-OmOutboundCall calls: a SIP user agent (RFC 3261) over UDP that sends
// INVITE and ACK, answers requests, and hands each message arriving on its socket to the events
// ReceiveRequest or ReceiveResponse, raised on its receive thread. UDP only; no retransmissions,
// no authentication. Compiled into OmgPowerShell together with Sdp.cs.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Independentsoft.Sip.Sdp;

namespace Independentsoft.Sip
{
	public enum ProtocolType
	{
		Udp
	}

	public enum SipMethod
	{
		Invite,
		Ack,
		Other
	}

	public delegate void ReceiveRequestEventHandler(object sender, RequestEventArgs e);

	public delegate void ReceiveResponseEventHandler(object sender, ResponseEventArgs e);

	public class RequestEventArgs : EventArgs
	{
		public RequestEventArgs(Request request)
		{
			Request = request;
		}

		public Request Request { get; }
	}

	public class ResponseEventArgs : EventArgs
	{
		public ResponseEventArgs(Response response)
		{
			Response = response;
		}

		public Response Response { get; }
	}

	// A SIP message: start line, headers in their order (a name may repeat, e.g. Via), and a body of
	// type application/sdp as SessionDescription (other bodies are dropped).
	public abstract class Message
	{
		// Compact header names (RFC 3261 7.3.3) and their long forms.
		private static readonly Dictionary<string, string> compact = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "v", "Via" }, { "f", "From" }, { "t", "To" }, { "i", "Call-ID" }, { "m", "Contact" },
			{ "l", "Content-Length" }, { "c", "Content-Type" }
		};

		internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

		public SessionDescription SessionDescription { get; set; }

		internal abstract string StartLine { get; }

		internal void AddHeader(string name, string value)
		{
			Headers.Add(new KeyValuePair<string, string>(name, value));
		}

		// The first value of the header, or null.
		internal string Header(string name)
		{
			foreach (KeyValuePair<string, string> header in Headers)
			{
				if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return header.Value;
				}
			}
			return null;
		}

		internal IEnumerable<string> AllHeaders(string name)
		{
			foreach (KeyValuePair<string, string> header in Headers)
			{
				if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					yield return header.Value;
				}
			}
		}

		// The message as sent: the body is the session description, if any.
		internal byte[] ToBytes()
		{
			string body = SessionDescription != null ? SessionDescription.ToString() : "";
			StringBuilder text = new StringBuilder(StartLine).Append("\r\n");
			foreach (KeyValuePair<string, string> header in Headers)
			{
				text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
			}
			if (SessionDescription != null)
			{
				text.Append("Content-Type: application/sdp\r\n");
			}
			text.Append("Content-Length: ").Append(Encoding.UTF8.GetByteCount(body)).Append("\r\n\r\n").Append(body);
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		// A request or a response read from a datagram; null when it is no SIP message.
		internal static Message Parse(byte[] data)
		{
			string text = Encoding.UTF8.GetString(data);
			int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			int bodyStart = end + 4;
			if (end < 0)
			{
				end = text.IndexOf("\n\n", StringComparison.Ordinal);
				bodyStart = end + 2;
			}
			if (end < 0)
			{
				end = text.Length;
				bodyStart = text.Length;
			}
			string[] lines = text.Substring(0, end).Replace("\r\n", "\n").Split('\n');
			string[] start = lines[0].Split(new[] { ' ' }, 3);
			if (start.Length < 3)
			{
				return null;
			}
			Message message;
			int code;
			if (start[0] == "SIP/2.0")
			{
				if (!int.TryParse(start[1], NumberStyles.None, CultureInfo.InvariantCulture, out code))
				{
					return null;
				}
				message = new Response(code, start[2]);
			}
			else if (start[2] == "SIP/2.0")
			{
				message = new Request(start[0], start[1]);
			}
			else
			{
				return null;
			}
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				if ((line.StartsWith(" ") || line.StartsWith("\t")) && message.Headers.Count > 0)
				{
					// a folded line continues the header before it
					KeyValuePair<string, string> last = message.Headers[message.Headers.Count - 1];
					message.Headers[message.Headers.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + " " + line.Trim());
					continue;
				}
				int colon = line.IndexOf(':');
				if (colon <= 0)
				{
					continue;
				}
				string name = line.Substring(0, colon).Trim();
				string longName;
				if (compact.TryGetValue(name, out longName))
				{
					name = longName;
				}
				message.AddHeader(name, line.Substring(colon + 1).Trim());
			}
			byte[] rest = Encoding.UTF8.GetBytes(text.Substring(bodyStart));
			int length;
			if (!int.TryParse(message.Header("Content-Length"), NumberStyles.None, CultureInfo.InvariantCulture, out length)
				|| length > rest.Length)
			{
				length = rest.Length;
			}
			string body = Encoding.UTF8.GetString(rest, 0, length);
			string type = message.Header("Content-Type");
			if (body.Length > 0 && type != null && type.StartsWith("application/sdp", StringComparison.OrdinalIgnoreCase))
			{
				message.SessionDescription = SessionDescription.Parse(body);
			}
			return message;
		}

		// The URI of a From/To/Contact value: within <>, else up to the parameters.
		internal static string Uri(string value)
		{
			int open = value.IndexOf('<');
			if (open >= 0)
			{
				int close = value.IndexOf('>', open);
				return value.Substring(open + 1, (close < 0 ? value.Length : close) - open - 1);
			}
			int semicolon = value.IndexOf(';');
			return (semicolon < 0 ? value : value.Substring(0, semicolon)).Trim();
		}
	}

	public class Request : Message
	{
		internal Request(string method, string uri)
		{
			MethodName = method;
			RequestUri = uri;
			switch (method)
			{
				case "INVITE":
					Method = SipMethod.Invite;
					break;
				case "ACK":
					Method = SipMethod.Ack;
					break;
				default:
					Method = SipMethod.Other;
					break;
			}
		}

		public SipMethod Method { get; }

		internal string MethodName;

		internal string RequestUri;

		// Where a received request came from: its responses go there.
		internal IPEndPoint Source;

		// The To tag that this side's responses to the request carry.
		internal string LocalTag;

		internal override string StartLine
		{
			get { return MethodName + " " + RequestUri + " SIP/2.0"; }
		}
	}

	public class Response : Message
	{
		internal Response(int statusCode, string reasonPhrase)
		{
			StatusCode = statusCode;
			ReasonPhrase = reasonPhrase;
		}

		public int StatusCode { get; }

		internal string ReasonPhrase;

		internal override string StartLine
		{
			get { return "SIP/2.0 " + StatusCode.ToString(CultureInfo.InvariantCulture) + " " + ReasonPhrase; }
		}
	}

	// A request that this client sent, with the last response that came to it.
	public class RequestResponse
	{
		internal RequestResponse(Request request)
		{
			Request = request;
		}

		internal Request Request;

		internal Response Response;
	}

	public class SipClient
	{
		private UdpClient socket;

		private int cseq;

		private readonly List<RequestResponse> sent = new List<RequestResponse>();

		public event ReceiveRequestEventHandler ReceiveRequest;

		public event ReceiveResponseEventHandler ReceiveResponse;

		// The local address; after Bind, with the port that the socket got.
		public IPEndPoint LocalIPEndPoint { get; set; }

		// Where requests go.
		public IPEndPoint RemoteIPEndPoint { get; set; }

		public ProtocolType Protocol { get; set; }

		// Milliseconds without any message after which the client stops listening; 0: never.
		public int Timeout { get; set; }

		// Opens the socket on LocalIPEndPoint and starts listening.
		public void Bind()
		{
			socket = new UdpClient(LocalIPEndPoint ?? new IPEndPoint(IPAddress.Any, 0));
			socket.Client.ReceiveTimeout = Timeout;
			LocalIPEndPoint = (IPEndPoint)socket.Client.LocalEndPoint;
			Thread receiver = new Thread(Receive);
			receiver.IsBackground = true;
			receiver.Name = "SipClient";
			receiver.Start(socket);
		}

		// Closes the socket; the receive thread ends.
		public void Disconnect()
		{
			if (socket != null)
			{
				socket.Close();
				socket = null;
			}
		}

		// Sends an INVITE from "from" to "to" (SIP URIs) carrying the session description, and
		// returns at once; the responses come through ReceiveResponse.
		public RequestResponse Invite(string from, string to, string contact, SessionDescription sessionDescription)
		{
			Request invite = new Request("INVITE", to);
			invite.AddHeader("Via", Via());
			invite.AddHeader("Max-Forwards", "70");
			invite.AddHeader("From", "<" + from + ">;tag=" + NewId());
			invite.AddHeader("To", "<" + to + ">");
			invite.AddHeader("Call-ID", NewId() + "@" + LocalIPEndPoint.Address);
			invite.AddHeader("CSeq", Interlocked.Increment(ref cseq).ToString(CultureInfo.InvariantCulture) + " INVITE");
			invite.AddHeader("Contact", "<" + contact + ">");
			invite.SessionDescription = sessionDescription;
			RequestResponse requestResponse = new RequestResponse(invite);
			lock (sent)
			{
				sent.Add(requestResponse);
			}
			Send(invite, RemoteIPEndPoint);
			return requestResponse;
		}

		// ACK of an INVITE that got a final response other than 2xx: same transaction (Via, CSeq
		// number) as the INVITE, To as the response gave it.
		public void Ack(RequestResponse requestResponse)
		{
			Request invite = requestResponse.Request;
			Message to = (Message)requestResponse.Response ?? invite;
			Request ack = new Request("ACK", invite.RequestUri);
			ack.AddHeader("Via", invite.Header("Via"));
			ack.AddHeader("Max-Forwards", "70");
			ack.AddHeader("From", invite.Header("From"));
			ack.AddHeader("To", to.Header("To"));
			ack.AddHeader("Call-ID", invite.Header("Call-ID"));
			ack.AddHeader("CSeq", invite.Header("CSeq").Split(' ')[0] + " ACK");
			Send(ack, RemoteIPEndPoint);
		}

		// ACK of a 2xx response to an INVITE: a request of its own within the dialog, to the
		// response's Contact.
		public void Ack(Response response)
		{
			string contact = response.Header("Contact");
			Request ack = new Request("ACK", Message.Uri(contact ?? response.Header("To")));
			ack.AddHeader("Via", Via());
			ack.AddHeader("Max-Forwards", "70");
			ack.AddHeader("From", response.Header("From"));
			ack.AddHeader("To", response.Header("To"));
			ack.AddHeader("Call-ID", response.Header("Call-ID"));
			ack.AddHeader("CSeq", response.Header("CSeq").Split(' ')[0] + " ACK");
			Send(ack, RemoteIPEndPoint);
		}

		// Sends the response to a received request back to where the request came from.
		public void SendResponse(Response response, Request request)
		{
			response.Headers.Clear();
			foreach (string via in request.AllHeaders("Via"))
			{
				response.AddHeader("Via", via);
			}
			string to = request.Header("To");
			if (response.StatusCode > 100 && to != null && !to.Contains(";tag="))
			{
				if (request.LocalTag == null)
				{
					request.LocalTag = NewId();
				}
				to += ";tag=" + request.LocalTag;
			}
			response.AddHeader("From", request.Header("From"));
			response.AddHeader("To", to);
			response.AddHeader("Call-ID", request.Header("Call-ID"));
			response.AddHeader("CSeq", request.Header("CSeq"));
			if (response.StatusCode > 100)
			{
				response.AddHeader("Contact", "<sip:" + LocalIPEndPoint + ">");
			}
			Send(response, request.Source ?? RemoteIPEndPoint);
		}

		// Answers a received request with 200 OK.
		public void AcceptRequest(Request request)
		{
			SendResponse(new Responses.OK(), request);
		}

		private string Via()
		{
			return "SIP/2.0/UDP " + LocalIPEndPoint + ";rport;branch=z9hG4bK" + NewId();
		}

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 16);
		}

		private void Send(Message message, IPEndPoint to)
		{
			UdpClient udp = socket;
			if (udp == null)
			{
				return; // disconnected
			}
			byte[] data = message.ToBytes();
			try
			{
				udp.Send(data, data.Length, to);
			}
			catch (ObjectDisposedException)
			{
				// disconnected meanwhile
			}
		}

		private void Receive(object state)
		{
			UdpClient udp = (UdpClient)state;
			while (true)
			{
				IPEndPoint from = null;
				byte[] data;
				try
				{
					data = udp.Receive(ref from);
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused
					|| e.SocketErrorCode == SocketError.ConnectionReset)
				{
					continue; // an earlier datagram found no listener
				}
				catch (SocketException)
				{
					return; // Timeout passed without a message
				}
				catch (ObjectDisposedException)
				{
					return; // disconnected
				}
				Message message;
				try
				{
					message = Message.Parse(data);
				}
				catch (FormatException)
				{
					continue; // a number in the SDP that does not parse
				}
				Request request = message as Request;
				Response response = message as Response;
				if (request != null)
				{
					request.Source = from;
					if (ReceiveRequest != null)
					{
						ReceiveRequest(this, new RequestEventArgs(request));
					}
				}
				else if (response != null)
				{
					lock (sent)
					{
						foreach (RequestResponse requestResponse in sent)
						{
							if (requestResponse.Request.Header("Call-ID") == response.Header("Call-ID")
								&& requestResponse.Request.Header("CSeq") == response.Header("CSeq"))
							{
								requestResponse.Response = response;
							}
						}
					}
					if (ReceiveResponse != null)
					{
						ReceiveResponse(this, new ResponseEventArgs(response));
					}
				}
			}
		}
	}
}

namespace Independentsoft.Sip.Responses
{
	public class Trying : Response
	{
		public Trying() : base(100, "Trying")
		{
		}
	}

	public class Ringing : Response
	{
		public Ringing() : base(180, "Ringing")
		{
		}
	}

	public class OK : Response
	{
		public OK() : base(200, "OK")
		{
		}
	}
}
