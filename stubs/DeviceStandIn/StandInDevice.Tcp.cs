// Stand-in for the device's TCP server: escaped frames both ways; it never closes
// first unless told to drop its connections.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>Listens on 127.0.0.1:port (0 picks a free port); returns the port.</summary>
        public int StartTcp(int port)
        {
            TcpPort = Listen(port, client =>
            {
                client.NoDelay = true;
                new StreamLink(this, client.GetStream());
            });
            return TcpPort;
        }

        public int TcpPort;

        /// <summary>Accepts connections on 127.0.0.1:port (0 picks a free port) until Dispose; returns the port.</summary>
        public int Listen(int port, Action<TcpClient> accepted)
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
            listener.Start();
            OnStop(listener.Stop);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        accepted(listener.AcceptTcpClient());
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
    }
}
