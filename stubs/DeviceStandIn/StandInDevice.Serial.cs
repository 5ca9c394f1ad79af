// Stand-in for the device's serial line (its end of a socat pty pair: escaped frames both ways, read all
// the time, stale bytes dropped at start) and for a Bluetooth device that receives text over RFCOMM, which
// the 32feet replacement carries over loopback TCP: it prints each text it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>Texts received over RFCOMM, in order.</summary>
        public readonly List<string> RfcommTexts = new List<string>();

        [DllImport("libc")]
        private static extern int tcflush(int fd, int queueSelector);

        /// <summary>Serves the device end of a pty pair as a plain file stream; returns the path.</summary>
        public string StartSerial(string path)
        {
            var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            tcflush(stream.SafeFileHandle.DangerousGetHandle().ToInt32(), 0); // TCIFLUSH: bytes left from an earlier host
            new StreamLink(this, stream);
            return path;
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port); each connection carries one text. Returns the port.</summary>
        public int StartRfcomm(int port)
        {
            return Listen(port, client => new Thread(() =>
            {
                string text = new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
                client.Close();
                lock (RfcommTexts)
                {
                    RfcommTexts.Add(text);
                }
                Console.WriteLine("rfcomm text: " + text);
            }) { IsBackground = true }.Start());
        }
    }
}
