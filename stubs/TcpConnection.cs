// Stand-in for the host's TCP connection library (Maps.Common.TcpConnection), written from the
// plug-in's calls: Tcl commands out on one connection, replies in through a local listener.
using Maps.Common.TcpConnection.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Maps.Common.TcpConnection.Interfaces
{
    public interface ITcpConnectionFactory
    {
        ITcpConnection CreateTcpConnection(string host, int port);
    }

    public interface ITcpConnection : IDisposable
    {
        /// <summary>
        /// Opens a listener on a free local port for the replies, and returns the port.
        /// </summary>
        int StartListening();

        /// <summary>
        /// Sends one command to the remote host.
        /// </summary>
        void SendData(string data);

        void SendData(string format, params object[] args);

        /// <summary>
        /// Waits a short time for one peer, and gives all that it sent before closing; false when
        /// none came.
        /// </summary>
        bool TryReceiveMessage(out string message);
    }
}

namespace Maps.Common.TcpConnection.Factories
{
    public class TcpConnectionFactory : ITcpConnectionFactory
    {
        public ITcpConnection CreateTcpConnection(string host, int port)
        {
            return new TcpConnection(host, port);
        }
    }

    /// <summary>
    /// One connection to the remote host, opened at the first command and kept until disposed.
    /// </summary>
    public sealed class TcpConnection : ITcpConnection
    {
        private const int ReceiveTimeoutMilliseconds = 2000;
        private readonly string host;
        private readonly int port;
        private TcpClient client;
        private TcpListener listener;

        public TcpConnection(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public int StartListening()
        {
            listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void SendData(string data)
        {
            if (client == null)
            {
                client = new TcpClient(host, port);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(data + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void SendData(string format, params object[] args)
        {
            SendData(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public bool TryReceiveMessage(out string message)
        {
            message = null;
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(ReceiveTimeoutMilliseconds);
            while (!listener.Pending())
            {
                if (DateTime.UtcNow >= deadline)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            using (TcpClient peer = listener.AcceptTcpClient())
            using (var reader = new StreamReader(peer.GetStream(), Encoding.UTF8))
            {
                message = reader.ReadToEnd();
            }
            return true;
        }

        public void Dispose()
        {
            client?.Close();
            listener?.Stop();
        }
    }
}
