// QuickStart: open a device over TCP, print its descriptor and targets, read its application connection status, close.
// Usage: mono QuickStart.exe HOST PORT
using System;
using System.Net;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;

namespace QuickStart
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The device gets its target address and port and is attached to the interface as its
            // parent before Open is called with that same device.
            var iface = new EthTCP_APIpacketInterface(null);
            // The first argument must be a literal IP address, because IPAddress.Parse does not
            // resolve host names; a missing argument or a malformed address or port throws here.
            var device = new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse(args[0]), TargetPort = int.Parse(args[1]) };
            device.ParentCommInterface = iface;

            ErrorCode err = iface.Open(device);
            // Any code other than ERR_OK is printed and ends the program with exit code 1, before
            // anything is read from the device.
            if (err != ErrorCode.ERR_OK)
            {
                Console.WriteLine("Open failed: " + err);
                return 1;
            }

            var d = device.DeviceDescriptor;
            Console.WriteLine($"Device: {d.CompanyName} {d.ProductName} (HW {d.HWversionNumber}, FW {d.FWversionNumber}, protocol {d.CommunicationProtocolIdentificator}, packet version {device.ProtocolType})");
            var targets = iface.GetTargets();
            foreach (var target in targets)
            {
                Console.WriteLine($"Target {target.TargetNumber}: {target.TargetType}, {target.TargetState}");
            }

            // The status query goes to the first target that GetTargets returned.
            var status = new DeviceManagerAPI().SysInfoAndEvents.Sync.AppConnectionStatus(targets[0], 500);
            Console.WriteLine($"Application connection: {status.Status} ({status.Error})");

            // Close is reached only on the path that printed the status, which then returns exit
            // code 0.
            iface.Close();
            return 0;
        }
    }
}
