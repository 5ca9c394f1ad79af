/*
 * Wraps a UdpClient that can broadcast and can share its local address with other sockets, and
 * binds it to one local endpoint at a time. OpenSocket replaces and binds the client, then starts
 * a chain of asynchronous receives. Each received datagram goes, with its sender's endpoint, to
 * OnEthDataReceived subscribers on the receive callback's thread. Send goes through only while the
 * client is bound, and OpenSocket and IsOpen share boundLock so neither sees a half-replaced
 * client.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public class EthUDPraw
    {
        private UdpClient _UdpClient;

        private IPAddress _LocalIP;
        private Int32 _LocalPort;

        /// <summary>
        /// Guards the swap of _UdpClient in OpenSocket so that IsOpen cannot read it
        /// mid-replacement.
        /// </summary>
        private object boundLock = new object();

        public event DlgOnEthDataReceived OnEthDataReceived;

        public EthUDPraw()
        {
            CreateUDPClient();
        }

        private void CreateUDPClient()
        {
            _UdpClient = new UdpClient()
            {
                EnableBroadcast = true,
                ExclusiveAddressUse = false
            };
        }

        /// <summary>
        /// Returns false if closing, recreating or binding throws, for example when the endpoint is
        /// already in use; listening starts only after a successful bind.
        /// </summary>
        public bool OpenSocket(IPAddress localIP, Int32 localPort)
        {
            this._LocalIP = localIP;
            this._LocalPort = localPort;

            lock (boundLock)
            {
                try
                {
                    // A fresh client is made on every open, because a closed socket cannot be
                    // bound again; the one it replaces is closed first.
                    _UdpClient.Close();
                    CreateUDPClient();

                    IPEndPoint LocalIpEndPoint = new IPEndPoint(_LocalIP, _LocalPort);
                    _UdpClient.Client.Bind(LocalIpEndPoint);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            StartListening();

            return true;
        }

        public bool IsOpen()
        {
            lock (boundLock)
            {
                // The null-conditional makes a missing underlying Socket read as closed instead of
                // throwing.
                return _UdpClient.Client?.IsBound == true;
            }
        }

        public void CloseSocket()
        {
            _UdpClient.Close();
        }

        private void StartListening()
        {
            // Only one receive is pending at a time; the callback issues the next one only after a
            // successful EndReceive or a reset notice.
            _UdpClient.BeginReceive(new AsyncCallback(Receive), new object());
        }

        public static int GetAvailablePort(int startingPort)
        {
            return Utils.NetworkingUtils.GetAvailablePort(startingPort);
        }

        /// <summary>
        /// Any failure other than a reset, such as the ObjectDisposedException raised once the
        /// client is closed, ends the receive chain until OpenSocket runs again, and nothing is
        /// raised for it.
        /// </summary>
        private void Receive(IAsyncResult ar)
        {
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

            Byte[] receivedBytes = null;
            try
            {
                receivedBytes = _UdpClient.EndReceive(ar, ref RemoteIpEndPoint);
                StartListening();
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
            {
                // A reset notice (an earlier datagram reached a closed port) leaves the socket
                // open, so listening goes on.
                try { StartListening(); } catch (Exception) { }
            }
            catch (Exception)
            {
            }
            // Null means EndReceive failed, so there is no datagram to report.
            if (receivedBytes == null)
            {
                return;
            }

            /*************************************************/
            // Event OnEthDataReceived
            OnEthDataReceived?.Invoke(RemoteIpEndPoint, receivedBytes);
        }

        public int Send(IPAddress targetIP, int targetPort, Byte[] data)
        {
            int bytesSent = 0;

            // Returns 0 without sending when the socket is not bound; 0 also reports a send that
            // threw.
            if (!IsOpen()) return bytesSent;

            lock (this)
            {
                try
                {
                    IPEndPoint RemoteIpEndPoint = new IPEndPoint(targetIP, targetPort);
                    bytesSent =_UdpClient.Send(data, data.Length, RemoteIpEndPoint);
                }
                catch
                {
                    bytesSent = 0;
                }
            }

            return bytesSent;
        }
    }
}
