using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CommunicationLibrary.Communication.Interface.Ethernet.TCP.LowLevel
{
    /// <summary>
    /// Class implement generic TCP/IP client. It also simplify interface.
    /// </summary>
    public class EthTCPclientRaw
    {
        private TcpClient tcpClient;
        private NetworkStream TCPstream;

        public EthTCPclientRaw()
        {
            tcpClient = new TcpClient();
        }

        /// <summary>
        /// Establish TCP connection by invoke functions defined by .NET TcpClient class.
        /// </summary>
        /// <param name="TargetIP"></param>
        /// <param name="TargetPort"></param>
        /// <param name="timeout">Timeout is implemented code by code.</param>
        /// <returns></returns>
        public bool OpenSocket(IPAddress TargetIP, int TargetPort, int timeout)
        {
            bool retVal = false;

            try
            {
                // A fresh TcpClient is made on every open, because a closed TcpClient cannot
                // connect again.
                tcpClient = new TcpClient();

                IAsyncResult asyncResult = tcpClient.BeginConnect(TargetIP, TargetPort, null, new object());
                // BeginConnect has no timeout of its own; waiting on its handle limits the connect
                // to the given number of milliseconds.
                bool connectResult = asyncResult.AsyncWaitHandle.WaitOne(timeout);

                if (!connectResult)
                {
                    // The throw sends a timed-out connect into the catch, so every failure returns
                    // false with the stream set to null and the client closed.
                    throw new Exception("Failed to connect.");
                }

                tcpClient.EndConnect(asyncResult);
                TCPstream = tcpClient.GetStream();

                retVal = true;
            }
            catch
            {
                tcpClient.Close();
                TCPstream = null;
                retVal = false;
            }

            return retVal;
        }
        
        /// <summary>
        /// Overload function to evade timeout parameter.
        /// </summary>
        /// <param name="TargetIP"></param>
        /// <param name="TargetPort"></param>
        /// <returns></returns>
        public bool OpenSocket(IPAddress TargetIP, int TargetPort)
        {
            bool retVal = false;

            try
            {
                // A fresh TcpClient is made here too, because a closed one cannot connect again.
                tcpClient = new TcpClient();
                tcpClient.Connect(TargetIP, TargetPort);
                TCPstream = tcpClient.GetStream();

                retVal = true;
            }
            catch
            {
                TCPstream = null;
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Function check if communication is established.
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            try
            {
                // CloseSocket clears the stream; the socket's Connected flag alone can be set again by
                // a send that finishes on another thread after the close.
                return TCPstream != null && tcpClient.Connected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Close connection if is established.
        /// Need to be called explicitly after cancel communication, than nothing inside not working.
        /// </summary>
        public void CloseSocket()
        {
            try
            {
                // Close is called only on a connected client; the stream is closed separately
                // below in either case.
                if(tcpClient.Connected)
                {
                    tcpClient.Close();
                }
            }
            catch
            {
                /// Cleanup section cannot fail
            }
            try
            {
                TCPstream?.Close();
                TCPstream = null;
            }
            catch
            { 
            }
        }

        public bool SendData(byte[] dataToSend, int offset, int size, int timeout)
        {
            try
            {
                TCPstream.WriteTimeout = timeout;
                TCPstream.Write(dataToSend, offset, size);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SendData(byte[] dataToSend, int offset, int size)
        {
            try
            {
                // A WriteTimeout of -1 means the write may block without limit.
                TCPstream.WriteTimeout = -1;
                TCPstream.Write(dataToSend, offset, size);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Algorithm for unknown data to read.
        /// </summary>
        public bool ReadData(out byte[] buffer, int maxSizeToRead, out int bytesRead, int timeout)
        {
            try
            {
                TCPstream.ReadTimeout = timeout;
                buffer = new byte[maxSizeToRead];
                // Read returns 0 when the peer has closed the connection, so true can come back
                // with no data.
                bytesRead = TCPstream.Read(buffer, 0, maxSizeToRead);
  
                return true;
            }
            catch
            {
                // On any failure, including a read timeout, an empty array is returned so callers
                // never get null.
                buffer = new byte[0];
                bytesRead = 0;
                return false;
            }
        }

        public bool ReadData(out byte[] buffer, int maxSizeToRead, int timeout)
        {
            try
            {
                TCPstream.ReadTimeout = timeout;
                buffer = new byte[maxSizeToRead];
                int bytesRead = TCPstream.Read(buffer, 0, maxSizeToRead);
                // The buffer is trimmed to the bytes actually read: 1024 requested and 37 received
                // gives a 37-byte array.
                buffer = buffer.ToList().GetRange(0, bytesRead).ToArray();

                return true;
            }
            catch
            {
                buffer = new byte[0];
                return false;
            }
        }

        public bool ReadData(out byte[] buffer, int maxSizeToRead, out int bytesRead)
        {
            try
            {
                TCPstream.ReadTimeout = -1;
                buffer = new byte[maxSizeToRead];
                bytesRead = TCPstream.Read(buffer, 0, maxSizeToRead);
                
                return true;
            }
            catch
            {
                buffer = new byte[0];
                bytesRead = 0;
                return false;
            }
        }

        public bool ReadData(out byte[] buffer, int maxSizeToRead)
        {
            try
            {
                TCPstream.ReadTimeout = -1;
                buffer = new byte[maxSizeToRead];
                int bytesRead = TCPstream.Read(buffer, 0, maxSizeToRead);
                buffer = buffer.ToList().GetRange(0, bytesRead).ToArray();

                return true;
            }
            catch
            {
                buffer = new byte[0];
                return false;
            }
        }
    }
}
