/*
 * Answers questions about the host: whether the Mono runtime is loaded, the first local IPv4
 * address, and which desktop OS family is running.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;


namespace CommunicationLibrary.Communication.Utils.OsUtil
{
    public static class OsUtil
    {
        public static readonly bool IsRunningOnMono;


        static OsUtil()
        {
            // Computed once by the static constructor, from whether the type Mono.Runtime can be
            // found.
            IsRunningOnMono = _IsRunningOnMono();
        }

        private static bool _IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        public static IPAddress GetLocalIpAddress()
        {
            string strHostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);

            // Returns the first IPv4 entry in the order DNS lists them and throws when there is
            // none.
            foreach (IPAddress addr in ipEntry.AddressList)
            {
                if (addr.AddressFamily == AddressFamily.InterNetwork)
                {
                    return addr;
                }
            }

            throw new Exception("Local IP Address Not Found!");
        }

        static public Platforms GetCurrentPlatform()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {

                // Mac can report PlatformID.Unix, so the presence of four directories typical of
                // macOS separates it from Linux; the & operator evaluates all four checks.
                bool isMacDir = (Directory.Exists("/Applications")
                    & Directory.Exists("/System")
                    & Directory.Exists("/Users")
                    & Directory.Exists("/Volumes"));
                if (isMacDir)
                    return Platforms.Mac;

                return Platforms.Linux;
            }
            else if (Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return Platforms.Mac;
            }

            // Any platform ID other than Unix or MacOSX is treated as Windows.
            return Platforms.Windows;
        }
    }
}
