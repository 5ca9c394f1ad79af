// Stand-in for one of the maker's devices, as a program: mono DeviceStandIn.exe [options].
// Options: --version 1|2|3 (packet version it answers in, default 3), --product NAME, --protocol IDENT
// (BootCMD = bootloader state), --tcp PORT, --udp [PORT] (discovery and DPSTP data on 0.0.0.0, default 50000),
// --part-size N (largest UDP part, default 538), --keepalive MS (advertised keep-alive timeout, default 2000,
// 0 = none), --tls PORT (TLS 1.2 with standin-tls.pfx).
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
