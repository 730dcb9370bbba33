// Stands in for Independentsoft.Sip.Sdp, the SDP part of the SIP library Independentsoft.Sip (served
// by no package registry). Only the members that OmgPowerShell's Test-OmOutboundCall uses: a session
// description (RFC 4566) written out as SDP text for a SIP body, and read back from one.
// Compiled into OmgPowerShell together with Sip.cs.

using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Independentsoft.Sip.Sdp
{
	public class SessionDescription
	{
		public int Version { get; set; }

		public Owner Owner { get; set; }

		public string Name { get; set; }

		public Connection Connection { get; set; }

		public List<Time> Time { get; } = new List<Time>();

		public List<Media> Media { get; } = new List<Media>();

		// The SDP text, one "x=value" line each, CRLF line ends.
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			text.Append("v=").Append(Version).Append("\r\n");
			if (Owner != null)
			{
				text.AppendFormat("o={0} {1} {2} IN {3} {4}\r\n", Owner.Username, Owner.SessionID, Owner.Version,
					AddressType(Owner.Address), Owner.Address);
			}
			text.Append("s=").Append(string.IsNullOrEmpty(Name) ? "-" : Name).Append("\r\n");
			if (Connection != null)
			{
				text.AppendFormat("c=IN {0} {1}\r\n", AddressType(Connection.Address), Connection.Address);
			}
			foreach (Time time in Time)
			{
				text.AppendFormat("t={0} {1}\r\n", time.StartTime, time.StopTime);
			}
			foreach (Media media in Media)
			{
				text.AppendFormat("m={0} {1} {2}", media.Type, media.Port, media.TransportProtocol);
				foreach (string format in media.MediaFormats)
				{
					text.Append(' ').Append(format);
				}
				text.Append("\r\n");
				foreach (KeyValuePair<string, string> attribute in media.Attributes)
				{
					text.Append("a=").Append(attribute.Key);
					if (!string.IsNullOrEmpty(attribute.Value))
					{
						text.Append(':').Append(attribute.Value);
					}
					text.Append("\r\n");
				}
			}
			return text.ToString();
		}

		// Reads SDP text; lines it does not know (and attributes before the first m= line) are
		// skipped.
		internal static SessionDescription Parse(string text)
		{
			SessionDescription sdp = new SessionDescription();
			Media media = null;
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				if (line.Length < 2 || line[1] != '=')
				{
					continue;
				}
				string value = line.Substring(2);
				string[] parts = value.Split(' ');
				switch (line[0])
				{
					case 'v':
						sdp.Version = int.Parse(value, CultureInfo.InvariantCulture);
						break;
					case 'o':
						if (parts.Length >= 6)
						{
							sdp.Owner = new Owner();
							sdp.Owner.Username = parts[0];
							sdp.Owner.SessionID = long.Parse(parts[1], CultureInfo.InvariantCulture);
							sdp.Owner.Version = long.Parse(parts[2], CultureInfo.InvariantCulture);
							sdp.Owner.Address = parts[5];
						}
						break;
					case 's':
						sdp.Name = value;
						break;
					case 'c':
						if (parts.Length >= 3)
						{
							sdp.Connection = new Connection();
							sdp.Connection.Address = parts[2];
						}
						break;
					case 't':
						if (parts.Length >= 2)
						{
							sdp.Time.Add(new Time(long.Parse(parts[0], CultureInfo.InvariantCulture),
								long.Parse(parts[1], CultureInfo.InvariantCulture)));
						}
						break;
					case 'm':
						if (parts.Length >= 3)
						{
							media = new Media();
							media.Type = parts[0];
							media.Port = int.Parse(parts[1].Split('/')[0], CultureInfo.InvariantCulture);
							media.TransportProtocol = parts[2];
							for (int i = 3; i < parts.Length; i++)
							{
								media.MediaFormats.Add(parts[i]);
							}
							sdp.Media.Add(media);
						}
						break;
					case 'a':
						if (media != null)
						{
							int colon = value.IndexOf(':');
							media.Attributes.Add(colon < 0 ? value : value.Substring(0, colon),
								colon < 0 ? "" : value.Substring(colon + 1));
						}
						break;
				}
			}
			return sdp;
		}

		private static string AddressType(string address)
		{
			return address != null && address.Contains(":") ? "IP6" : "IP4";
		}
	}

	// o= line: the session's originator.
	public class Owner
	{
		public string Username { get; set; }

		public long SessionID { get; set; }

		public long Version { get; set; }

		public string Address { get; set; }
	}

	// c= line.
	public class Connection
	{
		public string Address { get; set; }
	}

	// t= line: start and stop time (0 0: unbounded).
	public class Time
	{
		public Time(long startTime, long stopTime)
		{
			StartTime = startTime;
			StopTime = stopTime;
		}

		public long StartTime { get; set; }

		public long StopTime { get; set; }
	}

	// m= line with its a= lines.
	public class Media
	{
		public string Type { get; set; }

		public int Port { get; set; }

		public string TransportProtocol { get; set; }

		public List<string> MediaFormats { get; } = new List<string>();

		public AttributeList Attributes { get; } = new AttributeList();
	}

	// a= lines in their order; a name may repeat (rtpmap).
	public class AttributeList : List<KeyValuePair<string, string>>
	{
		public void Add(string name, string value)
		{
			Add(new KeyValuePair<string, string>(name, value));
		}
	}
}
