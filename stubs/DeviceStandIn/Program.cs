// Stand-in for one of the maker's devices, as a program: mono DeviceStandIn.exe [options].
// Options: --version 1|2|3 (packet version it answers in, default 3), --product NAME, --protocol IDENT
// (BootCMD = bootloader state), --held (held by another application until 0x173), and transports: --tcp PORT,
// --udp [PORT] (discovery and DPSTP data on 0.0.0.0, default 50000) with --part-size N (largest UDP part, default 538)
// and --keepalive MS (advertised keep-alive timeout, default 2000, 0 = none), --tls PORT (TLS 1.2 with
// standin-tls.pfx), --serial PATH (device end of a pty pair; may repeat), --rfcomm PORT (prints each text the 32feet
// replacement delivers on that loopback port), --usb PORT (bus connections from the MonoLibUsb replacement).
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var device = new StandInDevice(args);
            foreach (var line in device.Start())
            {
                Console.WriteLine(line);
            }
            Console.Out.Flush();
            string input;
            while ((input = Console.ReadLine()) != null)
            {
                Console.WriteLine(device.Input(input));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
