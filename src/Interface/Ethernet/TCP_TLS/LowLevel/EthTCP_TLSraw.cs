using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace CommunicationLibrary.Communication.Interface.Ethernet.TCP_TLS.LowLevel
{
    public class EthTCP_TLSraw
    {
        /// <summary>
        /// <code>Constructor</code> - Create an instance of <see cref="EthTCP_TLSraw"/>.
        /// </summary>
        public EthTCP_TLSraw()
        {
            tcpClient = new TcpClient();
        }

        /// <summary>
        /// <code>Constructor</code> - Create an instance of <see cref="EthTCP_TLSraw"/> with security settings.
        /// </summary>
        public EthTCP_TLSraw(X509CertificateCollection x509CertificateCollection)
        {
            this.x509CertificateCollection.AddRange(x509CertificateCollection);
            tcpClient = new TcpClient();
        }

        /// <summary>
        /// Function creates <see cref="TcpClient"/> and opens connection to the specified host and port.
        /// </summary>
        /// <param name="TargetIP"></param>
        /// <param name="TargetPort"></param>
        /// <returns></returns>
        public bool OpenSocket(IPAddress TargetIP, int TargetPort)
        {
            bool result = false;
            try
            {
                this.Server = TargetIP.ToString();
                // A new TcpClient is created on every call, as in the other OpenSocket.
                tcpClient.Close();
                tcpClient = new TcpClient();
                tcpClient.Connect(TargetIP, TargetPort);
                TCPstream = tcpClient.GetStream();
                // Only the stream is wrapped here, and no data can flow until AuthenticateServer
                // succeeds.
                TCPsslStream = new SslStream(TCPstream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                result = true;
            }
            catch (Exception)
            {
                this.Server = "";
                TCPsslStream = null;
                TCPstream = null;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Function checks if <see cref="TcpClient"/> is connected and returns bool.
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            try
            {
                return tcpClient.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Function closes <see cref="TcpClient"/> and <see cref="NetworkStream"/>.
        /// </summary>
        public void CloseSocket()
        {
            try
            {
                // Each resource is released in its own try block, so a failure in one still lets
                // the others close.
                if (tcpClient.Connected)
                {
                    tcpClient.Close();
                }
            }
            catch (Exception) { }

            try
            {
                if (TCPsslStream != null)
                {
                    TCPsslStream.Close();
                    TCPsslStream = null;
                }
            }
            catch (Exception) { }

            try
            {
                if (TCPstream != null)
                {
                    TCPstream.Close();
                    TCPstream = null;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes data to <see cref="NetworkStream"/> by defined byte array.
        /// </summary>
        /// <param name="dataToSend"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public bool SendData(byte[] dataToSend, int offset, int size)
        {
            try
            {
                // A timeout of -1 makes the write block indefinitely.
                TCPsslStream.WriteTimeout = -1;
                TCPsslStream.Write(dataToSend, offset, size);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads data from <see cref="NetworkStream"/> and returns byte array, number of bytes read and bool as result if the operation was successfull.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="maxSizeToRead"></param>
        /// <param name="bytesRead"></param>
        /// <returns></returns>
        public bool ReadData(out byte[] buffer, int maxSizeToRead, out int bytesRead)
        {
            try
            {
                // A timeout of -1 makes the read block until data arrives or the connection
                // closes.
                TCPsslStream.ReadTimeout = -1;
                buffer = new byte[maxSizeToRead];
                bytesRead = TCPsslStream.Read(buffer, 0, maxSizeToRead);
                return true;
            }
            catch (Exception)
            {
                buffer = new byte[0];
                bytesRead = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads data from <see cref="NetworkStream"/> and returns byte array and bool as result if the operation was successfull.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="maxSizeToRead"></param>
        /// <returns></returns>
        public bool ReadData(out byte[] buffer, int maxSizeToRead)
        {
            try
            {
                TCPsslStream.ReadTimeout = -1;
                buffer = new byte[maxSizeToRead];
                int bytesRead = TCPsslStream.Read(buffer, 0, maxSizeToRead);
                // The buffer is trimmed to the bytes actually read. A read of 0 means the peer
                // closed, and it returns true with an empty array.
                buffer = buffer.ToList().GetRange(0, bytesRead).ToArray();
                return true;
            }
            catch (Exception)
            {
                buffer = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Sender of <see cref="EthTCP_TLSraw"/>.
        /// </summary>
        /// <param name="dataToSend"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool SendData(byte[] dataToSend, int offset, int size, int timeout)
        {
            try
            {
                TCPsslStream.WriteTimeout = timeout;
                TCPsslStream.Write(dataToSend, offset, size);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Receiver of <see cref="EthTCP_TLSraw"/>.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="maxSizeToRead"></param>
        /// <param name="bytesRead"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool ReadData(out byte[] buffer, int maxSizeToRead, out int bytesRead, int timeout)
        {
            try
            {
                TCPsslStream.ReadTimeout = timeout;
                buffer = new byte[maxSizeToRead];
                bytesRead = TCPsslStream.Read(buffer, 0, maxSizeToRead);
                return true;
            }
            catch (Exception)
            {
                buffer = new byte[0];
                bytesRead = 0;
                return false;
            }
        }

        /// <summary>
        /// Receiver of <see cref="EthTCP_TLSraw"/>.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="maxSizeToRead"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool ReadData(out byte[] buffer, int maxSizeToRead, int timeout)
        {
            try
            {
                TCPsslStream.ReadTimeout = timeout;
                buffer = new byte[maxSizeToRead];
                int bytesRead = TCPsslStream.Read(buffer, 0, maxSizeToRead);
                buffer = buffer.ToList().GetRange(0, bytesRead).ToArray();
                return true;
            }
            catch (Exception)
            {
                buffer = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Function creates <see cref="TcpClient"/> and opens connection to the specified host and port. Try to connect only for given timemout in milliseconds.
        /// </summary>
        /// <param name="TargetIP"></param>
        /// <param name="TargetPort"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool OpenSocket(IPAddress TargetIP, int TargetPort, int timeout)
        {
            bool result = false;
            try
            {
                this.Server = TargetIP.ToString();
                // A new TcpClient is created on every call, because a TcpClient cannot reconnect
                // after a failed or closed connection; the one it replaces is closed first.
                tcpClient.Close();
                tcpClient = new TcpClient();
                var result_connect = tcpClient.BeginConnect(TargetIP, TargetPort, null, new object());
                // BeginConnect is used so the wait can be bounded. A timeout raises an exception
                // and resets the state in the handler below.
                if (!result_connect.AsyncWaitHandle.WaitOne(timeout))
                {
                    throw new Exception("Failed to connect.");
                }
                tcpClient.EndConnect(result_connect);
                TCPstream = tcpClient.GetStream();
                TCPsslStream = new SslStream(TCPstream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                result = true;
            }
            catch (Exception) { tcpClient.Close(); this.Server = ""; TCPsslStream = null; TCPstream = null; result = false; }
            return result;
        }

        /// <summary>
        /// Authenticates the server over TLS 1.2 within the given timeout in milliseconds and returns true if the stream is authenticated.
        /// </summary>
        /// <returns></returns>
        public bool AuthenticateServer(int timeout = 8000)
        {
            try
            {
                // The handshake is limited to TLS 1.2 with no revocation check. The host name used
                // for certificate matching is the target IP text saved at connect time.
                var result_authenticate = TCPsslStream.BeginAuthenticateAsClient(Server, x509CertificateCollection, SslProtocols.Tls12, false, null, new object());
                // On timeout this returns false, but the pending handshake is not cancelled.
                if (!result_authenticate.AsyncWaitHandle.WaitOne(timeout))
                {
                    throw new Exception("Failed to connect.");
                }
                return TCPsslStream.IsAuthenticated;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any chain or name error rejects the server, so the certificate must validate for the IP
        /// string used as the host name.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            return false;
        }

        private TcpClient tcpClient;
        private NetworkStream TCPstream;
        private SslStream TCPsslStream;

        private string Server = "";
        public X509CertificateCollection x509CertificateCollection = new X509CertificateCollection();
    }
}
