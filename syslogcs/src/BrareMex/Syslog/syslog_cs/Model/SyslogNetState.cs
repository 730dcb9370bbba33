using System;

using System.Net.Sockets;


namespace BrareMex.Syslog.syslog_cs.Model
{
    /// <summary>class for holding the UDP state</summary>
    internal class SyslogNetState : IDisposable
    {
        #region IDisposable Support

        internal readonly SyslogServer m_log;
        internal UdpClient m_udpClient;
        internal TcpClient m_tcpClient;
        internal byte[] m_buffer;
        internal int m_bufferpos;

        internal SyslogNetState(int bufsize, UdpClient client, SyslogServer log)
        {
            m_udpClient = client;
            m_log = log;
            m_buffer = new byte[bufsize];
            m_bufferpos = 0;
        }

        internal SyslogNetState(int bufsize, TcpClient client, SyslogServer log)
        {
            m_tcpClient = client;
            m_log = log;
            m_buffer = new byte[bufsize];
            m_bufferpos = 0;
        }

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // the UdpClient is the server's: it closes it
                    m_udpClient = null;

                    if (m_tcpClient != null)
                        m_tcpClient.Close();
                    m_tcpClient = null;

                    m_buffer = null;
                    m_bufferpos = 0;
                }

                disposedValue = true;
            }
        }

        // Added to implement the dispose pattern correctly.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose (bool remove) overload.
            Dispose(true);
        }
        #endregion
    }
}
