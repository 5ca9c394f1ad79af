using System;
using System.Linq;
using System.Net;
using System.Threading;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using DeviceStandIn;
using Xunit;

// Tests share loopback ports and timing; they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommunicationLibrary.Tests
{
    /// <summary>A device stand-in on a free TCP port with one interface opened on it, the way a caller opens a device.</summary>
    public sealed class TcpSession : IDisposable
    {
        public readonly StandInDevice Device;
        public readonly EthTCP_APIpacketInterface Interface = new EthTCP_APIpacketInterface(null);
        public readonly Device_EthernetTCP EthDevice;
        public CommTarget Main => Interface.GetTargets().First();

        public TcpSession(params string[] args)
        {
            Device = new StandInDevice(args.Concat(new[] { "--tcp", "0" }).ToArray());
            Device.Start();
            EthDevice = new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse("127.0.0.1"), TargetPort = Device.TcpPort };
            EthDevice.ParentCommInterface = Interface;
            Assert.Equal(ErrorCode.ERR_OK, Interface.Open(EthDevice));
        }

        public void Dispose()
        {
            Interface.Close();
            Device.Dispose();
        }

        /// <summary>Waits a few seconds at most for a condition.</summary>
        public static bool Eventually(Func<bool> condition, int ms = 3000)
        {
            return SpinWait.SpinUntil(condition, ms);
        }
    }

    /// <summary>Stand-ins started as the program starts them, and a finder that has found them.</summary>
    public static class StandIns
    {
        public static StandInDevice Start(params string[] args)
        {
            var device = new StandInDevice(args);
            device.Start();
            return device;
        }

        /// <summary>A finder on 127.0.0.1 asking every 300 ms, once it lists count entries.</summary>
        public static Eth_DPSTPdeviceFinder StartFinder(int count)
        {
            var finder = new Eth_DPSTPdeviceFinder(300);
            Assert.True(finder.StartDeviceFinding(IPAddress.Parse("127.0.0.1")));
            Assert.True(TcpSession.Eventually(() => finder.GetAvailableDevices().Count == count));
            return finder;
        }
    }
}
