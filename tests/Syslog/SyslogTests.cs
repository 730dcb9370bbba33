using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using BrareMex.Syslog.syslog_cs;
using BrareMex.Syslog.syslog_cs.Model;
using Xunit;

namespace Tests.Syslog
{
    public class SyslogTests
    {
        [Fact]
        public void ServerDeliversUdpAndTcpMessagesInBothFormats()
        {
            var got = new BlockingCollection<string>();
            using var server = new SyslogServer();
            server.MessageReceived += (sender, socket, m) => got.Add(socket.ProtocolType + " " + m.SyslogMsgType + " " + m.MSG);
            server.StartSyslogListener("127.0.0.1", 0);

            // TCP: two messages with a blank line between and the start of a third in one write,
            // its end in a later write that fills the read buffer up to its last byte
            using var tcp = new TcpClient("127.0.0.1", server.Port);
            tcp.GetStream().Write(Encoding.ASCII.GetBytes("<165>1 - host app - - - t1\n\n<13>Oct 11 22:14:15 host app: t2\n<165>1 - host"));
            var all = Take(got, 2);
            tcp.GetStream().Write(Encoding.ASCII.GetBytes(" app - - - t\n"));

            // UDP: one datagram is one message, no trailing LF; an empty or bad datagram first must not stop the rest
            using var udp = new UdpClient();
            foreach (var d in new[] { "", "msg\nxyz", "<165>1 2003-10-11T22:14:15.003Z host app - - - u1", "<13>Oct 11 22:14:15 host app: u2" })
                udp.Send(Encoding.ASCII.GetBytes(d), "127.0.0.1", server.Port);

            all = all.Concat(Take(got, 3)).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { "Tcp RFC3164_BSD app: t2", "Tcp RFC5424 t", "Tcp RFC5424 t1", "Udp RFC3164_BSD app: u2", "Udp RFC5424 u1" }, all);

            // the sender closes: the server closes its end too (read gives 0, not a timeout)
            tcp.Client.Shutdown(SocketShutdown.Send);
            tcp.Client.ReceiveTimeout = 5000;
            Assert.Equal(0, tcp.Client.Receive(new byte[1]));
        }

        static string[] Take(BlockingCollection<string> got, int n)
        {
            return Enumerable.Range(0, n).Select(_ => got.TryTake(out var s, 5000) ? s : "timeout").ToArray();
        }

        [Theory]
        [InlineData("<13>hello, a message without header", "hello, a message without header")]  // RFC 3164 keeps the first body byte
        [InlineData("<165>1 - host app - - [id a=\"1\"] hello", "hello")]                           // RFC 5424 MSG without the space
        [InlineData("<13>caf\u00e9 in Latin-1, no header here", "caf\u00e9 in Latin-1, no header here")] // Latin-1 is not U+FFFD
        public void ParsesMessageText(string raw, string msg)
        {
            Assert.Equal(msg, SyslogMessage.FromBytes(Encoding.Latin1.GetBytes(raw)).MSG);
        }

        [Fact]
        public void Rfc5424KeepsStructuredData()
        {
            var m = (SyslogMessage_rfc5424)SyslogMessage.FromBytes(Encoding.ASCII.GetBytes("<165>1 - host app - - [a x=\"1\" e=\"\" z=\"v\"][b y=\"2\"][c]"));
            Assert.Equal("[a x=\"1\" e=\"\" z=\"v\"][b y=\"2\"][c]", m.STRUCTUREDDATA);
            Assert.Equal(new[] { "a", "b", "c" }, m.StructuredData.Select(e => e.Id));
            Assert.Equal(new[] { "1", "", "v" }, m.StructuredData[0].Parameters.Select(p => p.Value));
        }
    }
}
