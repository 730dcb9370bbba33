using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Threading.Tasks;

using BrareMex.Syslog.syslog_cs.Model;


namespace BrareMex.Syslog.syslog_cs
{
    /// <summary>
    /// Handles syslog messages on a udp socket
    /// </summary>
    public class SyslogServer : IDisposable
    {
        private const int MAX_BUFFER_SIZE = 2048;                             // defines max activity buffer per sender 
        private System.Net.Sockets.UdpClient m_udp;                           // udp class implementation
        private System.Net.Sockets.TcpListener m_tcp;                         // tcp class implementation
        private System.Threading.CancellationTokenSource m_cancel;            // cancellation token source to control tasks

        /// <summary>
        /// EventHandler type for incomming log messages
        /// </summary>
        /// <param name="sender">transmitter</param>
        /// <param name="socket">receiving socket informations</param>
        /// <param name="message">message received</param>
        public delegate void MessageReceivedDelegate(object sender, Socket socket, ISyslogMessage message);

        /// <summary>
        /// EventHandler for incomming messages
        /// </summary>
        public event MessageReceivedDelegate MessageReceived;
        
        /// <summary>
        /// EventHandler type for incomming sender requests
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="client">client informations</param>
        internal delegate void TcpConnectionEstablishedDelegate(object sender, TcpClient client);

        /// <summary>
        /// EventHandler for incomming sender requests
        /// </summary>
        internal event TcpConnectionEstablishedDelegate TcpConnectionEstablished;

        /// <summary>
        /// Reference for disposed value
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Syslog server port
        /// </summary>
        /// <remarks>Well-Known port number for Syslog is 514</remarks>
        public int Port { get; private set; }

        /// <summary>
        /// Syslog server ip address
        /// </summary>
        public string IpAddress { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public SyslogServer()
        {
        }

        /// <summary>
        /// Start listening
        /// </summary>
        /// <param name="localInterface">Local ip address to bind, if null use any address</param>
        /// <param name="port">Local port to bind, if 0 choose free port</param>
        /// <returns>TRUE if successfully started listening, otherwise FALSE</returns>
        public bool StartSyslogListener(string localInterface = null, int port = 514)
        {
            try
            {
                this.StopSyslogListener();
                m_cancel = new System.Threading.CancellationTokenSource();
                bool bRunningSocket = false;

                // try binding to specific endpoint
                if(string.IsNullOrEmpty(localInterface)==false)
                {
                    IPAddress epAddress;
                    if(IPAddress.TryParse(localInterface, out epAddress))
                    {
                        try
                        {
                            this.m_udp = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(epAddress, port));
                            bRunningSocket = true;
                        }
                        catch(Exception ex)
                        {
                            this.m_udp = null;
                            throw ex;
                        }
                    }
                }

                // binding to specific endpoint was not possible or local ip not supplied, use default configuration
                if (bRunningSocket == false)
                {
                    this.m_udp = new System.Net.Sockets.UdpClient(port);
                }

                // get real udp endpoint
                port = (this.m_udp.Client.LocalEndPoint as IPEndPoint).Port;
                string ipAddress = (this.m_udp.Client.LocalEndPoint as IPEndPoint).Address.ToString();
                this.Port = port;
                this.IpAddress = ipAddress;

                // try starting up tcp
                try
                {
                    this.m_tcp = new TcpListener(this.m_udp.Client.LocalEndPoint as IPEndPoint);
                }
                catch(Exception pex)
                {
                    this.m_tcp = null;
                    throw pex;
                }

                if (this.m_tcp == null)
                {
                    this.m_tcp = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, port);
                }

                // start listeren
                this.m_tcp.Start();

                // start receiving connections
                System.IAsyncResult r2 = this.m_tcp.BeginAcceptTcpClient(new AsyncCallback(this.OnSyslogTcpAccept), this);

                // receive udp syslog
                SyslogNetState state = new SyslogNetState(MAX_BUFFER_SIZE, this.m_udp, this);
                System.IAsyncResult r1 = this.m_udp.BeginReceive(new AsyncCallback(OnSyslogUdpRead), state);

                return (!r1.IsCompleted && !r2.IsCompleted);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stop listening
        /// </summary>
        public void StopSyslogListener()
        {
            if (this.m_cancel != null)
                m_cancel.Cancel();

            if (m_udp != null)
            {
                m_udp.Close();
            }
            m_udp = null;

            if (m_tcp != null)
            {
                m_tcp.Stop();
            }
            m_tcp = null;
        }

        /// <summary>
        /// Callback function for incoming UDP frames.
        /// Parses syslog messages and fires
        /// event SyslogMessageReceived.
        /// </summary>
        /// <param name="ar">Async State Object</param>
        private void OnSyslogUdpRead(System.IAsyncResult ar)
        {
            SyslogNetState state = ar.AsyncState as SyslogNetState;
            if (state == null)
                return;

            if (state.m_udpClient == null)
                return;

            lock (state.m_udpClient)
            {
                try
                {
                    System.Net.IPEndPoint e = new System.Net.IPEndPoint(IPAddress.Any, 0);

                    // read buffer
                    Byte[] receivedBytes = state.m_udpClient.EndReceive(ar, ref e);
                    int iReadCount = receivedBytes.Length;

                    // make room for the datagram, pending bytes beyond the maximum message size are dropped
                    if (state.m_bufferpos + iReadCount >= state.m_buffer.Length)
                    {
                        if (state.m_bufferpos > MAX_BUFFER_SIZE)
                            state.m_bufferpos = 0;
                        byte[] grown = new byte[state.m_bufferpos + iReadCount + 1];
                        System.Array.Copy(state.m_buffer, 0, grown, 0, state.m_bufferpos);
                        state.m_buffer = grown;
                    }

                    // copy to buffer
                    System.Array.Copy(receivedBytes, 0, state.m_buffer, state.m_bufferpos, iReadCount);

                    // remote endpoint infos
                    string sRemoteAddress = e.Address.ToString();
                    int iRemoteProt = e.Port;

                    // analyze buffer
                    this.AnalyzeBuffer(state, iReadCount, sRemoteAddress);
                }
                catch (System.Net.Sockets.SocketException sex)
                {
                    state.Dispose();
                }
                catch (System.ObjectDisposedException odex)
                {
                    state.Dispose();
                }
                catch (Exception ex)
                {
                    // a bad datagram: drop it, the server's socket goes on receiving
                    state.m_buffer = new byte[MAX_BUFFER_SIZE];
                    state.m_bufferpos = 0;
                    state.m_udpClient.BeginReceive(new AsyncCallback(OnSyslogUdpRead), state);
                }
            }
        }

        /// <summary>
        /// Analyze the socket buffer array for message or forwarding request
        /// </summary>
        private void OnSyslogTcpAccept(System.IAsyncResult ar)
        {
            // get server
            SyslogServer srv = ar.AsyncState as SyslogServer;
            if (srv == null)
                return;

            // disposing
            if (srv.disposedValue)
                return;

            if (srv.m_tcp == null)
                return;

            lock (srv.m_tcp)
            {
                try
                {
                    // server is null
                    if (srv.m_tcp == null)
                        return;

                    // server is null
                    if (srv.m_tcp.Server == null)
                        return;

                    // socket is not bound
                    if (srv.m_tcp == null || srv.m_tcp.Server.IsBound == false)
                        return;

                    // disposing
                    if (srv?.disposedValue ?? true)
                        return;

                    // get client
                    TcpClient client = srv.m_tcp.EndAcceptTcpClient(ar);

                    // accept remote client
                    string sRemoteAddress = (client.Client.RemoteEndPoint as IPEndPoint).Address.ToString();
                    int iRemoteProt = (client.Client.RemoteEndPoint as IPEndPoint).Port;

                    // handle session in separate thread
                    Thread t = new Thread(delegate () {
                        if (srv.TcpConnectionEstablished != null)
                            srv.TcpConnectionEstablished(srv, client);
                    });
                    t.Start();

                    // read stream
                    SyslogNetState state = new SyslogNetState(MAX_BUFFER_SIZE, client, srv);

                    // start reading
                    if (client.GetStream()?.CanRead ?? false)
                        client.GetStream().BeginRead(state.m_buffer, 0, MAX_BUFFER_SIZE, new AsyncCallback(OnSyslogTcpRead), state);
                    else
                        state.Dispose();
                    
                    // again for next client
                    srv.m_tcp.BeginAcceptTcpClient(new AsyncCallback(srv.OnSyslogTcpAccept), srv);

                }
                catch (Exception ex)
                {
                    // a client that could not be taken: again for next client, while still listening
                    if (srv.m_tcp?.Server?.IsBound ?? false)
                        srv.m_tcp.BeginAcceptTcpClient(new AsyncCallback(srv.OnSyslogTcpAccept), srv);
                }
            }
        }
         
        /// <summary>
        /// Analyze the socket buffer array for message or forwarding request
        /// </summary>
        private void OnSyslogTcpRead(System.IAsyncResult ar)
        {
            SyslogNetState state = ar.AsyncState as SyslogNetState;
            if (state == null)
                return;

            if (state.m_tcpClient == null)
                return;

            // remote endpoint infos
            string sRemoteAddress = (state.m_tcpClient.Client.RemoteEndPoint as IPEndPoint).Address.ToString();
            int iRemoteProt = (state.m_tcpClient.Client.RemoteEndPoint as IPEndPoint).Port;

            // client not connected anymore
            if (state.m_tcpClient.Connected == false || state.m_tcpClient.Client.Connected == false)
                return;

            {
                try
                {
                    System.Net.IPEndPoint e = new System.Net.IPEndPoint(IPAddress.Any, 0);
                    int iReadCount = state.m_tcpClient.GetStream().EndRead(ar);
                    if (iReadCount > 0)
                    {
                        // analyze array for contents
                        this.AnalyzeBuffer(state, iReadCount, sRemoteAddress);

                        // again for next client, behind the remaining bytes
                        if (state.m_tcpClient.GetStream()?.CanRead ?? false)
                            state.m_tcpClient.GetStream().BeginRead(state.m_buffer, state.m_bufferpos, state.m_buffer.Length - state.m_bufferpos, new AsyncCallback(OnSyslogTcpRead), state);
                    }
                    else
                        state.Dispose();
                }
                catch (System.Net.Sockets.SocketException sex)
                {
                    state.Dispose();
                }
                catch (System.ObjectDisposedException odex)
                {
                    state.Dispose();
                }
                catch (Exception ex)
                {
                    state.Dispose();
                }
            }
        }

        /// <summary>
        /// Analyze the socket buffer array for message or forwarding request
        /// </summary>
        private void AnalyzeBuffer(SyslogNetState logState, int iReadCount, string sRemoteAddress)
        {
            int iArrayLen = logState.m_bufferpos + iReadCount;
            if (iArrayLen>0)
            {
                // check buffer is still sized for syslog
                // cut and propagate

                byte[] message = null;

                // process the buffer
                bool bEndTracked = false;
                // a UDP datagram is one message: scan on to the 0x00 byte behind it, which ends it
                for(int i=0;i<iArrayLen + (logState.m_udpClient != null ? 1 : 0);i++)
                {
                    // initial 0x00 byte before syslog message
                    if (logState.m_buffer[i] == 0x00)
                    {
                        bEndTracked = true;
                        message = new byte[i];
                        Array.Copy(logState.m_buffer, 0, message, 0, i);

                        // multiple syslog concatinated into one packet
                        if (i + 1 < iArrayLen)
                        {
                            // skip all 0x00 bytes
                            for (; i < iArrayLen && logState.m_buffer[i] == 0x00; i++) ;

                            if (i < iArrayLen)
                            {
                                byte[] cachedTmp = new byte[iArrayLen - i];
                                Array.Copy(logState.m_buffer, i, cachedTmp, 0, iArrayLen - i);
                                logState.m_buffer = new byte[Math.Max(MAX_BUFFER_SIZE, cachedTmp.Length + 1)];
                                Array.Copy(cachedTmp, 0, logState.m_buffer, 0, cachedTmp.Length);
                                logState.m_bufferpos = cachedTmp.Length;
                                break;
                            }
                            else
                            {
                                // handle buffer underrun
                                logState.m_buffer = new byte[MAX_BUFFER_SIZE];
                                logState.m_bufferpos = 0;
                                break;
                            }
                        }

                        // handle buffer underrun
                        logState.m_buffer = new byte[MAX_BUFFER_SIZE];
                        logState.m_bufferpos = 0;
                        break;
                    }

                    // final 0x0aa syslog message termination
                    if (logState.m_buffer[i] == 0x0a)
                    {
                        bEndTracked = true;
                        int iMsgLen = i;

                        if (i>0 && logState.m_buffer[i - 1] == 0x0d)
                        {
                            iMsgLen = i - 1;
                            message = new byte[iMsgLen];
                        }
                        else if ((i + 1 < iArrayLen && logState.m_buffer[i + 1] == 0x0d) || i + 1 >= iArrayLen || logState.m_buffer[i+1] == 0x00)
                        {
                            iMsgLen = i;
                            message = new byte[iMsgLen];
                        }
                        else if (i+1 < iArrayLen && logState.m_buffer[i+1] == 0x3c)         // additional flush log
                        {
                            iMsgLen = i;
                            message = new byte[iMsgLen];
                        }
                        else
                        {
                            iMsgLen = i;
                            message = new byte[iMsgLen];
                        }

                        Array.Copy(logState.m_buffer, 0, message, 0, iMsgLen);

                        // multiple syslog concatinated into one packet
                        if (i + 1 < iArrayLen)
                        {
                            i++;

                            // skip all 0x00 bytes
                            for (; i < iArrayLen && logState.m_buffer[i] == 0x00; i++) ;

                            if (i < iArrayLen)
                            {
                                byte[] cachedTmp = new byte[iArrayLen - i];
                                Array.Copy(logState.m_buffer, i, cachedTmp, 0, iArrayLen - i);
                                logState.m_buffer = new byte[Math.Max(MAX_BUFFER_SIZE, cachedTmp.Length + 1)];
                                Array.Copy(cachedTmp, 0, logState.m_buffer, 0, cachedTmp.Length);
                                logState.m_bufferpos = cachedTmp.Length;
                                break;
                            }
                            else
                            {
                                // handle buffer underrun
                                logState.m_buffer = new byte[MAX_BUFFER_SIZE];
                                logState.m_bufferpos = 0;
                                break;
                            }
                        }

                        // handle buffer underrun
                        logState.m_buffer = new byte[MAX_BUFFER_SIZE];
                        logState.m_bufferpos = 0;
                        break;
                    }
                }

                // buffer was too small to read data
                // increase buffer size
                // ugly but simple solution to fix oversize problem
                if (bEndTracked == false && iArrayLen > MAX_BUFFER_SIZE)
                {
                    // unterminated data already exceeds the maximum message size, drop it
                    logState.m_buffer = new byte[MAX_BUFFER_SIZE];
                    logState.m_bufferpos = 0;
                }
                else if (bEndTracked==false)
                {
                    byte[] buf = new byte[iArrayLen];
                    Array.Copy(logState.m_buffer, 0, buf, 0, iArrayLen);
                    logState.m_buffer = new byte[iArrayLen* 2];
                    Array.Copy(buf, 0, logState.m_buffer, 0, buf.Length);
                    logState.m_bufferpos = buf.Length;
                }

                // analyze and parse after receive; the socket is taken now, as a sender that closes
                // disposes the state before the task runs
                Socket tcpSocket = logState.m_tcpClient?.Client;
                Task taskmsg = new Task(() =>
                {
                    try
                    {
                        // create message
                        ISyslogMessage msg = SyslogMessage.FromBytes(message, sRemoteAddress);

                        // handle UDP syslog
                        if (logState.m_udpClient != null)
                        {
                            // handle status
                            logState.m_log.HandleStatusMessage(msg, logState.m_udpClient);

                            // handle asyncron representation of object model syslog message

                            // thread safe event handler checking
                            lock (logState.m_log)
                            {
                                if (logState.m_log.MessageReceived != null)
                                    logState.m_log.MessageReceived(logState.m_log, logState.m_udpClient.Client, msg);
                            }
                        }

                        // handle TCP syslog
                        if (tcpSocket != null)
                        {
                            // handle status
                            logState.m_log.HandleStatusMessage(msg, logState.m_tcpClient);

                            // handle asyncron representation of object model syslog message

                            // thread safe event handler checking
                            lock (logState.m_log)
                            {
                                if (logState.m_log.MessageReceived != null)
                                    logState.m_log.MessageReceived(logState.m_log, tcpSocket, msg);
                            }
                        }

                        message = null;
                    }
                    catch (Exception ex)
                    {
                    }
                }, m_cancel.Token);
                taskmsg.Start();
                
                // the read held more: analyze the rest too (the last call continues receiving)
                if (bEndTracked && logState.m_bufferpos > 0)
                    this.AnalyzeBuffer(logState, 0, sRemoteAddress);
                // continue receiving again for next possible client
                else if (logState.m_udpClient != null)
                    logState.m_udpClient.BeginReceive(new AsyncCallback(OnSyslogUdpRead), logState);
            }
            // an empty datagram: continue receiving
            else if (logState.m_udpClient != null)
                logState.m_udpClient.BeginReceive(new AsyncCallback(OnSyslogUdpRead), logState);
        }

        /// <summary>
        /// Callback function for terminating asyncron  syslog message representation
        /// </summary>
        /// <param name="ia">Async State Object</param>
        private void OnMessageReceivedEventHandled(System.IAsyncResult ia)
        {
            SyslogNetState state = ia.AsyncState as SyslogNetState;
            if(state != null)
                if (state.m_log != null)
                    if (state.m_log.MessageReceived != null)
                        state.m_log.MessageReceived.EndInvoke(ia);
        }

        #region IDisposable override support

        /// <summary>
        /// Handle syslog status messages containing information about the syslog server
        /// </summary>
        /// <param name="syslogMessage">parsed message object</param>
        private bool HandleStatusMessage(ISyslogMessage status, UdpClient client)
        {

            return true;
        }

        /// <summary>
        /// Handle syslog status messages received over tcp
        /// </summary>
        /// <param name="status"></param>
        /// <param name="udpClient"></param>
        /// <returns></returns>
        private bool HandleStatusMessage(ISyslogMessage status, TcpClient client)
        {
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (m_cancel != null)
                    {
                        this.m_cancel.Cancel();
                        this.m_cancel.Dispose();
                    }

                    if (this.m_udp != null)
                    {
                        lock (this.m_udp)
                        {
                            m_udp.Close();
                        }
                        m_udp = null;
                    }

                    if (this.m_tcp != null)
                    {
                        lock (this.m_tcp)
                        {
                            this.m_tcp.Stop();
                        }
                        this.m_tcp = null;
                    }

                }

                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in der Dispose (bool remove) -Überladung ein, wie zuvor zu sehen.
            Dispose(true);
        }
        #endregion
    }
}
