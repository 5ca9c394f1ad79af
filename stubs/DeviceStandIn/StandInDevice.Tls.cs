// Stand-in for the device's TLS server: TLS 1.2 on 127.0.0.1 carrying the same escaped frames as TCP.
// Its certificate is kept here: standin-tls.pem (self-signed, subjectAltName IP:127.0.0.1, the one to
// trust with cert-sync --user) and standin-tls.pfx (the same with its key, embedded in the program).
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>The server certificate with its private key (null: standin-tls.pfx); a test may put another.</summary>
        public X509Certificate2 TlsCertificate;
        public int TlsPort;

        public static X509Certificate2 LoadCertificate(Assembly assembly, string resource)
        {
            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                return new X509Certificate2(bytes, "");
            }
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port); returns the port.</summary>
        public int StartTls(int port)
        {
            TlsCertificate = TlsCertificate ?? LoadCertificate(typeof(StandInDevice).Assembly, "standin-tls.pfx");
            TlsPort = Listen(port, client => new Thread(() =>
            {
                var ssl = new SslStream(client.GetStream());
                try
                {
                    ssl.AuthenticateAsServer(TlsCertificate, false, SslProtocols.Tls12, false);
                }
                catch (Exception)
                {
                    client.Close();
                    return;
                }
                new StreamLink(this, ssl);
            }) { IsBackground = true }.Start());
            return TlsPort;
        }
    }
}
