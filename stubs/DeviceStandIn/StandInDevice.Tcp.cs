// Stand-in for the device's TCP server: escaped frames both ways; it never closes
// first unless told to drop its connections.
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
            var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
            listener.Start();
            OnStop(listener.Stop);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        client.NoDelay = true;
                        AddLink(new StreamLink(this, client.GetStream()));
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
            TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            return TcpPort;
        }

        public int TcpPort;
    }
}
