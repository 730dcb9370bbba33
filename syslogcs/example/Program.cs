using System;
using System.Threading;
using BrareMex.Syslog.syslog_cs;

// Starts a syslog server on 127.0.0.1 and the port given on the command line (UDP and TCP)
// and prints each message it receives. Ctrl+C stops it.
class Program
{
    static void Main(string[] args)
    {
        SyslogServer server = new SyslogServer();
        server.MessageReceived += (sender, socket, message) =>
            Console.WriteLine("{0} {1} <{2}> {3}.{4} host={5} msg={6}", socket.ProtocolType, message.SyslogMsgType, message.PRIVAL, message.Facility, message.Severity, message.HOSTNAME, message.MSG);
        server.StartSyslogListener("127.0.0.1", int.Parse(args[0]));
        Console.WriteLine("listening on {0}:{1} (UDP and TCP)", server.IpAddress, server.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
