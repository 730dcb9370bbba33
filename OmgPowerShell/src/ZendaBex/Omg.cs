using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using foam_cswrapper;
using NetMQ;
using NetMQ.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;
using TalvoBex;

namespace ZendaBex
{
    /// <summary>
    /// Connection to one gateway box. The constructor finds the box over UDP (the box answers a
    /// discovery request with its serial number and address); commands then go over ZeroMQ or an
    /// SSH shell, files over SFTP.
    /// UDP protocol (text, one request per datagram): "OMG DISCOVER" is answered with "OMG BOX" and
    /// NAME=VALUE lines (serial, ip, hostname, sshport, sipport); "OMG CMD tag command" is answered
    /// with "OMG RESULT tag exitcode" and the command's output.
    /// </summary>
    public class Omg : IDisposable
    {
        /// <summary>
        /// The connection that the cmdlets share between calls, and the UDP client that listens
        /// for discovery answers (bound to g_udpEndpoint).
        /// </summary>
        public static Omg g_omg;
        public static UdpClient g_udpClient;
        public static IPEndPoint g_udpEndpoint = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// Where discovery requests go when the identity is not an address (session variable
        /// OmgBroadcastAddress), and the boxes' UDP port.
        /// </summary>
        public const string DefaultBroadcastAddress = "255.255.255.255";
        public static string BroadcastAddress = DefaultBroadcastAddress;
        public static int UdpPort = 7770;
        public static int ZmqPort = 5555;

        // A command over SSH or ZeroMQ may run this long before its answer is given up.
        private const int CommandTimeout = 60000;

        public string m_sIdentity;
        public List<Omg> list = new List<Omg>();

        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string UserKeyFile { get; set; }
        public string ShellPrompt { get; set; }
        public uint Timeout { get; set; }
        public string ZmqUserPublicKey { get; set; }
        public string ZmqUserPrivateKey { get; set; }
        public string ZmqOmgPublicKey { get; set; }
        public bool PreferSSH { get; set; }
        public string OmgIpAddress { get; set; }
        public string OmgSerialNumber { get; set; }
        public bool OmgFound { get; set; }
        public string ErrorString { get; set; }
        public int SshPort { get; set; } = 22;
        public string SipPort { get; set; } = "5066";

        private UdpClient m_udp;
        private IPEndPoint m_discoveryTarget;
        private readonly ManualResetEvent m_found = new ManualResetEvent(false);
        private SshClient m_ssh;
        private ShellStream m_shell;
        private SftpClient m_sftp;
        private int m_tag;

        /// <summary>
        /// identity: serial number, IP address or "local" (the first box that answers).
        /// </summary>
        public Omg(string identity, string userName, string userPassword, string userKeyFile, string shellPrompt,
            uint timeout, string zmqUserPublicKey, string zmqUserPrivateKey, string zmqOmgPublicKey, bool preferSsh)
        {
            m_sIdentity = identity;
            UserName = userName;
            UserPassword = userPassword;
            UserKeyFile = userKeyFile;
            ShellPrompt = shellPrompt;
            Timeout = timeout;
            ZmqUserPublicKey = zmqUserPublicKey;
            ZmqUserPrivateKey = zmqUserPrivateKey;
            ZmqOmgPublicKey = zmqOmgPublicKey;
            PreferSSH = preferSsh;

            try
            {
                if (g_udpClient == null)
                {
                    g_udpClient = new UdpClient(g_udpEndpoint);
                    g_udpClient.EnableBroadcast = true;
                }
                m_udp = g_udpClient;
                // A serial number like "40123" would parse as an address too: only a dotted or
                // IPv6 address counts.
                IPAddress address;
                if (identity == null || !(identity.Split('.').Length == 4 || identity.Contains(':')) ||
                    !IPAddress.TryParse(identity, out address))
                {
                    address = IPAddress.Parse(BroadcastAddress);
                }
                m_discoveryTarget = new IPEndPoint(address, UdpPort);
                Thread receiver = new Thread(Receive);
                receiver.IsBackground = true;
                receiver.Start(m_udp);
                SendDiscovery();
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
            }
        }

        // A box that answered a discovery request.
        private Omg(Omg finder, Dictionary<string, string> answer)
        {
            m_sIdentity = answer.GetValueOrDefault("serial");
            OmgSerialNumber = m_sIdentity;
            UserName = finder.UserName;
            UserPassword = finder.UserPassword;
            UserKeyFile = finder.UserKeyFile;
            ShellPrompt = finder.ShellPrompt;
            Timeout = finder.Timeout;
            PreferSSH = true;
            SetAnswer(answer);
            OmgFound = true;
        }

        private void SetAnswer(Dictionary<string, string> answer)
        {
            int port;
            OmgIpAddress = answer.GetValueOrDefault("ip");
            OmgSerialNumber = answer.GetValueOrDefault("serial");
            if (int.TryParse(answer.GetValueOrDefault("sshport"), out port))
            {
                SshPort = port;
            }
            if (!string.IsNullOrEmpty(answer.GetValueOrDefault("sipport")))
            {
                SipPort = answer["sipport"];
            }
        }

        private void SendDiscovery()
        {
            byte[] request = Encoding.UTF8.GetBytes("OMG DISCOVER");
            m_udp.Send(request, request.Length, m_discoveryTarget);
        }

        // Collects discovery answers until the UDP client is closed.
        private void Receive(object state)
        {
            UdpClient udp = (UdpClient)state;
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                string[] lines = Encoding.UTF8.GetString(data).Split('\n');
                if (lines[0].Trim() != "OMG BOX")
                {
                    continue;
                }
                Dictionary<string, string> answer = new Dictionary<string, string>();
                foreach (string line in lines)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        answer[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
                if (string.IsNullOrEmpty(answer.GetValueOrDefault("ip")))
                {
                    answer["ip"] = from.Address.ToString();
                }
                lock (list)
                {
                    if (list.Exists(o => o.OmgSerialNumber == answer.GetValueOrDefault("serial") && o.OmgIpAddress == answer["ip"]))
                    {
                        continue;
                    }
                    list.Add(new Omg(this, answer));
                    if (!OmgFound && (m_sIdentity == "local" || m_sIdentity == answer.GetValueOrDefault("serial") || m_sIdentity == answer["ip"]))
                    {
                        SetAnswer(answer);
                        OmgFound = true;
                        m_found.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to timeout ms for the box's answer, asking again every second; true when found.
        /// </summary>
        public bool Wait5secsForIpAddress(uint timeout)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (!OmgFound && DateTime.UtcNow < end)
            {
                TimeSpan left = end - DateTime.UtcNow;
                if (m_found.WaitOne(left < TimeSpan.FromSeconds(1) ? left : TimeSpan.FromSeconds(1)))
                {
                    break;
                }
                try
                {
                    SendDiscovery();
                }
                catch (Exception)
                {
                    break;
                }
            }
            return OmgFound;
        }

        /// <summary>
        /// Stops listening for discovery answers.
        /// </summary>
        public void Close()
        {
            if (m_udp != null)
            {
                m_udp.Close();
                if (g_udpClient == m_udp)
                {
                    g_udpClient = null;
                }
                m_udp = null;
            }
        }

        /// <summary>
        /// Stops listening and ends the SSH and SFTP sessions.
        /// </summary>
        public void Dispose()
        {
            Close();
            CloseSsh();
            if (m_sftp != null)
            {
                m_sftp.Dispose();
                m_sftp = null;
            }
        }

        private void CloseSsh()
        {
            if (m_shell != null)
            {
                m_shell.Dispose();
                m_shell = null;
            }
            if (m_ssh != null)
            {
                m_ssh.Dispose();
                m_ssh = null;
            }
        }

        //
        // Commands
        //

        /// <summary>
        /// Runs a command over ZeroMQ when all three keys are set and SSH is not preferred, else
        /// over SSH.
        /// </summary>
        public List<string> DoCmd(string command)
        {
            if (!PreferSSH && !string.IsNullOrEmpty(ZmqUserPublicKey) && !string.IsNullOrEmpty(ZmqUserPrivateKey) &&
                !string.IsNullOrEmpty(ZmqOmgPublicKey))
            {
                return DoCmdZmq(command);
            }
            return DoCmdSsh(command);
        }

        private ConnectionInfo GetConnectionInfo()
        {
            if (string.IsNullOrEmpty(OmgIpAddress))
            {
                throw new InvalidOperationException("no connection to gateway");
            }
            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            if (!string.IsNullOrEmpty(UserKeyFile))
            {
                methods.Add(new PrivateKeyAuthenticationMethod(UserName, new PrivateKeyFile(UserKeyFile)));
            }
            if (UserPassword != null)
            {
                methods.Add(new PasswordAuthenticationMethod(UserName, UserPassword));
            }
            ConnectionInfo info = new ConnectionInfo(OmgIpAddress, SshPort, UserName, methods.ToArray());
            info.Timeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : 5000);
            return info;
        }

        private string PromptPattern()
        {
            return Regex.Escape(string.IsNullOrEmpty(ShellPrompt) ? "#" : ShellPrompt) + @"[ \t]*\z";
        }

        /// <summary>
        /// Runs a command in an SSH shell and returns its output lines, without the echoed command
        /// and the prompt.
        /// </summary>
        public List<string> DoCmdSsh(string command)
        {
            Regex prompt = new Regex(PromptPattern());
            if (m_shell == null || m_ssh == null || !m_ssh.IsConnected)
            {
                CloseSsh();
                m_ssh = new SshClient(GetConnectionInfo());
                m_ssh.Connect();
                // No echo: the shell then prints only the prompt and the output.
                Dictionary<TerminalModes, uint> modes = new Dictionary<TerminalModes, uint>();
                modes.Add(TerminalModes.ECHO, 0);
                m_shell = m_ssh.CreateShellStream("dumb", 1000, 50, 0, 0, 65536, modes);
                if (m_shell.Expect(prompt, TimeSpan.FromMilliseconds(CommandTimeout)) == null)
                {
                    CloseSsh();
                    throw new SshException("no shell prompt from gateway");
                }
            }
            m_shell.WriteLine(command);
            string output = m_shell.Expect(prompt, TimeSpan.FromMilliseconds(CommandTimeout));
            // Output may itself end in the prompt character (a Z85 key can end in '#'): the prompt
            // is only what nothing follows.
            while (output != null && WaitForData(50))
            {
                string more = m_shell.Expect(prompt, TimeSpan.FromMilliseconds(CommandTimeout));
                output = more == null ? null : output + more;
            }
            if (output == null)
            {
                // No prompt came back (e.g. the box went down): what arrived is the answer.
                try
                {
                    output = m_shell.Read() + "\n";
                }
                catch (Exception)
                {
                    output = "\n";
                }
                CloseSsh();
            }
            output = Regex.Replace(output, @"\x1b\[[0-9;?]*[A-Za-z]|\r", "");
            List<string> lines = new List<string>(output.Split('\n'));
            lines.RemoveAt(lines.Count - 1);
            if (lines.Count > 0 && lines[0].Trim() == command.Trim())
            {
                lines.RemoveAt(0);
            }
            return lines;
        }

        private bool WaitForData(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            return m_shell.DataAvailable;
        }

        /// <summary>
        /// Runs a command through the box's UDP responder and returns its output as one trimmed
        /// string, or null when no answer comes within Timeout.
        /// </summary>
        public string DoCmdUdp(string command)
        {
            string tag = Interlocked.Increment(ref m_tag).ToString();
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                byte[] request = Encoding.UTF8.GetBytes("OMG CMD " + tag + " " + command);
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(OmgIpAddress), UdpPort));
                DateTime end = DateTime.UtcNow.AddMilliseconds(Timeout);
                while (DateTime.UtcNow < end)
                {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string answer;
                    try
                    {
                        answer = Encoding.UTF8.GetString(udp.Receive(ref from));
                    }
                    catch (SocketException)
                    {
                        return null;
                    }
                    int nl = answer.IndexOf('\n');
                    string[] head = (nl < 0 ? answer : answer.Substring(0, nl)).Split(' ');
                    if (head.Length >= 3 && head[0] == "OMG" && head[1] == "RESULT" && head[2] == tag)
                    {
                        return nl < 0 ? "" : answer.Substring(nl + 1).Trim();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs a command over ZeroMQ (request/reply, CURVE with the user's key pair and the box's
        /// public key) and returns its output lines.
        /// </summary>
        public List<string> DoCmdZmq(string command)
        {
            if (string.IsNullOrEmpty(OmgIpAddress))
            {
                throw new InvalidOperationException("no connection to gateway");
            }
            if (string.IsNullOrEmpty(ZmqOmgPublicKey) || string.IsNullOrEmpty(ZmqUserPrivateKey))
            {
                throw new InvalidOperationException("no ZeroMQ keys for gateway");
            }
            using (RequestSocket socket = new RequestSocket())
            {
                socket.Options.CurveServerCertificate = NetMQCertificate.FromPublicKey(ZmqOmgPublicKey);
                socket.Options.CurveCertificate = new NetMQCertificate(ZmqUserPrivateKey, ZmqUserPublicKey);
                socket.Options.Linger = TimeSpan.Zero;
                socket.Connect(string.Format("tcp://{0}:{1}", OmgIpAddress, ZmqPort));
                socket.SendFrame(command);
                string answer;
                if (!socket.TryReceiveFrameString(TimeSpan.FromMilliseconds(CommandTimeout), out answer))
                {
                    return new List<string>();
                }
                return new List<string>(answer.TrimEnd('\n').Split('\n'));
            }
        }

        // Single-quotes a word for the box's shell.
        private static string Quote(string s)
        {
            return "'" + (s ?? "").Replace("'", "'\\''") + "'";
        }

        public string GetEnv(string name)
        {
            List<string> lines = DoCmd("echo \"$" + name + "\"");
            return lines.Count > 0 ? lines[0] : null;
        }

        public object GetEepromParam(string name)
        {
            List<string> lines = DoCmd("omgenvironment --get " + Quote(name));
            return lines.Count > 0 ? lines[0] : null;
        }

        public List<string> SetEepromParam(string name, string value)
        {
            return DoCmd("omgenvironment --set " + Quote(name + "=" + value));
        }

        public List<string> RemoveEepromParam(string name)
        {
            return DoCmd("omgenvironment --remove " + Quote(name));
        }

        /// <summary>
        /// Writes the space-separated NAME=VALUE pairs of data to the EEPROM.
        /// </summary>
        public List<string> WriteEeprom(string data)
        {
            return DoCmd("omgenvironment --set " + data);
        }

        /// <summary>
        /// Licence tag query; null when the box has no such licence value (unlicensed).
        /// </summary>
        public List<string> LicInfo(string product, string module, string path, string file, string type,
            string tagModuleCode, string tagName)
        {
            List<string> lines = DoCmd(string.Format("licinfo -p {0} -m {1} -d {2} -f {3} -t {4} -c {5} -n {6}",
                Quote(product), Quote(module), Quote(path), Quote(file), Quote(type), Quote(tagModuleCode), Quote(tagName)));
            lines.RemoveAll(l => l.Trim().Length == 0);
            return lines.Count > 0 ? lines : null;
        }

        public string GetVersion()
        {
            List<string> lines = DoCmd("cat /usr/version");
            return lines.Count > 0 ? lines[0].Trim() : null;
        }

        /// <summary>
        /// The box's address and SIP port, as its discovery answer gave them.
        /// </summary>
        public void GetUdpConnection(out string ip, out string port)
        {
            ip = OmgIpAddress;
            port = SipPort;
        }

        /// <summary>
        /// Quick restart: only the gateway's processes.
        /// </summary>
        public List<string> Restart()
        {
            return DoCmdSsh("omgrestart");
        }

        public List<string> Reboot()
        {
            return DoCmdSsh("reboot");
        }

        public List<string> Poweroff()
        {
            return DoCmdSsh("poweroff");
        }

        /// <summary>
        /// The network settings of the EEPROM: DhcpMode, IpAddress, IpMask, IpGateway, IpDns1,
        /// IpDns2.
        /// </summary>
        public object GetBaseConfiguration()
        {
            string[,] names = { { "IP_DHCPMODE", "DhcpMode" }, { "IP_ADDRESS", "IpAddress" }, { "IP_MASK", "IpMask" },
                { "IP_GW", "IpGateway" }, { "IP_DNS1", "IpDns1" }, { "IP_DNS2", "IpDns2" } };
            Dictionary<string, string> eeprom = new Dictionary<string, string>();
            foreach (string line in DoCmd("omgenvironment --dump"))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    eeprom[line.Substring(0, eq)] = line.Substring(eq + 1).Trim();
                }
            }
            NameValueList result = new NameValueList();
            for (int i = 0; i < names.GetLength(0); i++)
            {
                result.Add(new NameValue(names[i, 1], eeprom.GetValueOrDefault(names[i, 0], "")));
            }
            return result;
        }

        /// <summary>
        /// The dial plan settings of /data/config.cfg: ring-back country, SIP ports and each
        /// D channel's extension length.
        /// </summary>
        public object GetBaseDialPlan()
        {
            string tmp = SafeFileStream.GetTempFile("omg");
            try
            {
                ScpDownloadFile("/data/", "config.cfg", tmp, true);
                CsFoamDataUnit cfg = new CsFoamDataUnit(true);
                cfg.readData(tmp);
                NameValueList result = new NameValueList();
                if (!cfg.isData())
                {
                    return result;
                }
                int err = 0;
                result.Add(new NameValue("CountryCode", cfg.getString("Box.RingBackCountry", "", ref err, 0)));
                result.Add(new NameValue("SipBindPort", cfg.getString("Box.SipBindPort", "", ref err, 0)));
                result.Add(new NameValue("SipTlsBindPort", cfg.getString("Box.SipTlsBindPort", "", ref err, 0)));
                int count = cfg.getMemberCount("Box.DChannel");
                for (int n = 0; n < count; n++)
                {
                    CsFoamDataUnit dc = new CsFoamDataUnit();
                    if (cfg.getSubUnit("Box.DChannel", n, ref dc))
                    {
                        result.Add(new NameValue(string.Format("DChannel{0}.ExtLength", n), dc.getString("ExtLength", "", ref err, 0)));
                    }
                }
                return result;
            }
            finally
            {
                File.Delete(tmp);
            }
        }

        /// <summary>
        /// Makes sure the box holds /data/config.cfg: when it has none, the config.cfg of the
        /// local packages path is uploaded.
        /// </summary>
        public void CheckConfigCfg(string packagesPath)
        {
            if (ScpGetFileSize("/data/", "config.cfg") < 0 && !string.IsNullOrEmpty(packagesPath))
            {
                string local = Path.Combine(packagesPath, "config.cfg");
                if (!File.Exists(local) || !ScpUploadFile("/data/", "config.cfg", local))
                {
                    throw new FileNotFoundException("no config.cfg on gateway and none to upload", local);
                }
            }
        }

        /// <summary>
        /// Reads the markers that the certificate commands print and returns the message for the
        /// user; ok tells success. A verified certificate (tmpcert.pem with tmpkey.pem) or root
        /// certificate (tmpca.pem) is moved into place as cert.pem/key.pem or ca.pem.
        /// </summary>
        public string Cert_HandleMessage(List<string> lines, out bool ok)
        {
            ok = false;
            Regex marker = new Regex(@"^(OPENSSL_NEWREQUEST_EXIT|OPENSSL_VERIFYCERT_EXIT|OPENSSL_VERIFYROOTCA_EXIT):=(\d+)");
            foreach (string line in lines ?? new List<string>())
            {
                Match m = marker.Match(line.Trim());
                if (!m.Success)
                {
                    continue;
                }
                ok = m.Groups[2].Value == "0";
                switch (m.Groups[1].Value)
                {
                    case "OPENSSL_NEWREQUEST_EXIT":
                        return ok ? "Certificate request created" : "Certificate request failed (" + m.Groups[2].Value + ")";
                    case "OPENSSL_VERIFYCERT_EXIT":
                        if (ok)
                        {
                            ScpDeleteFile("/data/", "cert.pem");
                            ok = ScpRenameFile("/data/", "tmpcert.pem", "cert.pem");
                            ScpDeleteFile("/data/", "key.pem");
                            ok = ok && ScpRenameFile("/data/", "tmpkey.pem", "key.pem");
                        }
                        return ok ? "Certificate imported" : "Certificate does not match the request's key";
                    default:
                        if (ok)
                        {
                            ScpDeleteFile("/data/", "ca.pem");
                            ok = ScpRenameFile("/data/", "tmpca.pem", "ca.pem");
                        }
                        return ok ? "Root certificate imported" : "Root certificate not imported";
                }
            }
            return "";
        }

        //
        // Files (SFTP); a directory like ".ssh/" is relative to the login directory.
        //

        private SftpClient Sftp()
        {
            if (m_sftp == null || !m_sftp.IsConnected)
            {
                if (m_sftp != null)
                {
                    m_sftp.Dispose();
                }
                m_sftp = new SftpClient(GetConnectionInfo());
                m_sftp.Connect();
            }
            return m_sftp;
        }

        private static string RemotePath(string dir, string file)
        {
            return (dir ?? "").TrimEnd('/') + "/" + file;
        }

        /// <summary>
        /// throwOnError false: a missing file or failed copy gives false instead of an exception.
        /// </summary>
        public bool ScpDownloadFile(string dir, string file, string localFile, bool throwOnError)
        {
            try
            {
                using (FileStream fs = File.Create(localFile))
                {
                    Sftp().DownloadFile(RemotePath(dir, file), fs);
                }
                return true;
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }
                return false;
            }
        }

        public bool ScpUploadFile(string dir, string file, string localFile)
        {
            try
            {
                using (FileStream fs = File.OpenRead(localFile))
                {
                    Sftp().UploadFile(fs, RemotePath(dir, file), true);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The file's text (trimmed when trim is set), or null when it cannot be read.
        /// </summary>
        public string ScpReadTextFile(string dir, string file, bool trim)
        {
            try
            {
                string text = Sftp().ReadAllText(RemotePath(dir, file));
                return trim ? text.Trim() : text;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool ScpWriteTextFile(string dir, string file, string text)
        {
            return ScpWriteBinFile(dir, file, Encoding.UTF8.GetBytes(text ?? ""));
        }

        public bool ScpWriteBinFile(string dir, string file, byte[] data)
        {
            try
            {
                Sftp().WriteAllBytes(RemotePath(dir, file), data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ScpDeleteFile(string dir, string file)
        {
            try
            {
                Sftp().DeleteFile(RemotePath(dir, file));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ScpRenameFile(string dir, string oldName, string newName)
        {
            try
            {
                Sftp().RenameFile(RemotePath(dir, oldName), RemotePath(dir, newName));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Size in bytes, or -1 when the file is missing.
        /// </summary>
        public long ScpGetFileSize(string dir, string file)
        {
            try
            {
                return Sftp().GetAttributes(RemotePath(dir, file)).Size;
            }
            catch (SftpPathNotFoundException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Names of the entries of a directory (without "." and ".."), or null when it cannot be
        /// read.
        /// </summary>
        public string[] ScpGetDirectoryContent(string dir)
        {
            try
            {
                List<string> names = new List<string>();
                foreach (var entry in Sftp().ListDirectory(string.IsNullOrEmpty(dir) ? "." : dir))
                {
                    if (entry.Name != "." && entry.Name != "..")
                    {
                        names.Add(entry.Name);
                    }
                }
                return names.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
