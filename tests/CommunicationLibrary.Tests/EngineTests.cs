using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.MultiDeviceControl;
using DeviceStandIn;
using Xunit;

namespace CommunicationLibrary.Tests
{
    /// <summary>The multi-device engine and the universal interface over stand-ins found by one finder (discovery on UDP 50000).</summary>
    public class EngineTests
    {
        /// <summary>Exposes the engine's units, as a class derived from the engine sees them.</summary>
        private class Engine : MultiDeviceControlEngine
        {
            public Engine(ICommInterface commInterface) : base(commInterface)
            {
            }

            public MControlDevice Unit(StandInDevice device)
            {
                lock (DeviceListLocker)
                {
                    return Devices.Single(d => d.Name == device.ProductName);
                }
            }
        }

        private static List<StandInDevice> StartDevices(params string[][] options)
        {
            return options.Select(o => StandIns.Start(o.Concat(new[] { "--udp", "50000", "--tcp", "0" }).ToArray())).ToList();
        }

        /// <summary>Runs a call that must not hang, for a few seconds at most.</summary>
        private static T Within<T>(Func<T> call, int ms = 5000)
        {
            // The call runs on the thread pool. After ms milliseconds (5000 by default) the test
            // fails, and a hung task is left running. A failure inside the call comes back from
            // task.Result as an AggregateException.
            var task = Task.Run(call);
            Assert.True(task.Wait(ms), "the engine froze");
            return task.Result;
        }

        [Fact]
        public void J15_EngineConnectsBothDevicesReconnectsAfterDestroyAndDisconnectsAllOnStop()
        {
            var devices = StartDevices(new[] { "--product", "Alpha" }, new[] { "--product", "Beta" });
            var finder = StandIns.StartFinder(4);
            var engine = new Engine(new EthTCP_APIpacketInterface(finder));
            try
            {
                // Every available unit is added to the control group before the engine starts.
                engine.FilterAndAddRemoteDevicesToControlGroup(engine.GetAllAvailableDeviceControlUnits());
                engine.StartControlEngine();
                Assert.True(TcpSession.Eventually(() => engine.GetStatesOfDevices().All(s => s.state == MControlDeviceState_t.Initializing) && devices.All(d => d.AppConnected), 5000));
                Assert.Equal(2, engine.GetStatesOfDevices().Count);
                foreach (var device in devices)
                {
                    var unit = engine.Unit(device);
                    Assert.Equal(TargetType_t.main, unit.ControlUnitTarget.TargetType);
                    Assert.Equal(TargetType_t.LIN, Assert.Single(unit.OtherTargets).TargetType);
                }

                // Another application on the same device destroys the application connection.
                var otherApp = new EthTCP_APIpacketInterface(null);
                // A second interface, built without the finder, opens Alpha's TCP port directly
                // and acts as another application on the same device.
                var alpha = new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse("127.0.0.1"), TargetPort = devices[0].TcpPort, ParentCommInterface = otherApp };
                Assert.Equal(ErrorCode.ERR_OK, otherApp.Open(alpha));
                Assert.Equal(ErrorCode.ERR_OK, new DeviceManagerAPI().SysInfoAndEvents.Sync.DestroyAppConnection(otherApp.GetTargets().First(), 500).Error);
                otherApp.Close();
                // Alpha must lose its application connection at once, and the engine must then
                // restore it on its own within 5000 ms.
                Assert.False(devices[0].AppConnected);
                Assert.True(TcpSession.Eventually(() => devices[0].AppConnected && engine.Unit(devices[0]).State == MControlDeviceState_t.Initializing, 5000));

                Within(() => { engine.StopControlEngine(); return true; });
                Assert.All(devices, d => Assert.False(d.AppConnected));
                Assert.Empty(engine.GetConnectedDevices());
                Assert.All(engine.GetStatesOfDevices(), s => Assert.Equal(MControlDeviceState_t.NotConnected, s.state));
            }
            finally
            {
                // Runs even when an assertion fails, so UDP 50000 and the TCP ports are free for
                // the next test.
                finder.StopDeviceFinding();
                devices.ForEach(d => d.Dispose());
            }
        }

        [Fact]
        public void EngineDropsARefusingDeviceWithoutFreezingRemovesANeverConnectedOneAndTakesOverAHeldOneOnlyWhenBruteForcing()
        {
            var devices = StartDevices(new[] { "--product", "Locked" }, new[] { "--product", "Held", "--held" }, new[] { "--product", "Free" });
            devices[0].Locked = true;
            var finder = StandIns.StartFinder(6);
            var engine = new Engine(new EthTCP_APIpacketInterface(finder));
            try
            {
                // Free connects first, so its link is the pool's base interface.
                var units = engine.GetAllAvailableDeviceControlUnits();
                // The units are listed once and filtered by Name, so the later steps add the same
                // unit objects.
                engine.FilterAndAddRemoteDevicesToControlGroup(units.Where(u => u.Name == "Free").ToList());
                engine.StartControlEngine();
                // Unit is wrapped in Within because it takes DeviceListLocker, which a frozen
                // engine could hold forever.
                Assert.True(TcpSession.Eventually(() => Within(() => engine.Unit(devices[2])).State == MControlDeviceState_t.Initializing, 5000));
                // Locked and Held are added while the engine runs. With brute force still off,
                // Held must stay held and not reach Initializing within 1500 ms.
                engine.FilterAndAddRemoteDevicesToControlGroup(units.Where(u => u.Name != "Free").ToList());
                System.Threading.Thread.Sleep(1500);
                Assert.True(devices[1].HeldByOtherApp);
                Assert.NotEqual(MControlDeviceState_t.Initializing, Within(() => engine.Unit(devices[1])).State);

                // Removing the never-connected Held unit closes no other unit's link.
                Within(() => { engine.RemoveDeviceFromControlGroup(engine.Unit(devices[1])); return true; });
                // Free must still be Initializing after the removal.
                Assert.Equal(MControlDeviceState_t.Initializing, engine.Unit(devices[2]).State);
                // Held goes back into the group so that brute-force connecting can be tried on it.
                engine.FilterAndAddRemoteDevicesToControlGroup(units.Where(u => u.Name == "Held").ToList());

                // With BruteForceDeviceConnecting on, the engine must take Held over:
                // HeldByOtherApp clears and AppConnected sets.
                engine.BruteForceDeviceConnecting = true;
                Assert.True(TcpSession.Eventually(() => Within(() => engine.Unit(devices[1])).State == MControlDeviceState_t.Initializing, 5000));
                Assert.False(devices[1].HeldByOtherApp);
                Assert.True(devices[1].AppConnected);

                // Locked must end NotConnected without an application connection. Eventually uses
                // its default wait here.
                Assert.True(TcpSession.Eventually(() => Within(() => engine.Unit(devices[0])).State == MControlDeviceState_t.NotConnected));
                Assert.False(devices[0].AppConnected);
                Within(() => { engine.StopControlEngine(); return true; });
            }
            finally
            {
                finder.StopDeviceFinding();
                devices.ForEach(d => d.Dispose());
            }
        }

        [Fact]
        public void J16_UniversalInterfaceListsTcpAndUdpDevicesAndOpensTheOneAskedFor()
        {
            var devices = StartDevices(new[] { "--product", "Both" });
            var finder = StandIns.StartFinder(2);
            try
            {
                var universal = new UniversalAPIpacketInterface(new List<ICommInterface>
                {
                    UniversalAPIpacketInterface.CreateEthTCP_APIpacketInterface(finder),
                    UniversalAPIpacketInterface.CreateEthUDP_DPSTP_InterfaceInstance(finder)
                });
                var listed = universal.GetDevices();
                Assert.Equal(2, listed.Count);
                var udp = Assert.Single(listed.OfType<Device_EthernetUDP>());
                Assert.Single(listed.OfType<Device_EthernetTCP>());

                Assert.Equal(ErrorCode.ERR_OK, universal.Open(udp));
                Assert.True(universal.IsOpen());
                Assert.Equal("Both", udp.DeviceDescriptor.ProductName);
                Assert.IsType<EthUDP_APIpacketInterface>(universal.GetTargets().First().commInterface);
                universal.Close();
                Assert.False(universal.IsOpen());
            }
            finally
            {
                finder.StopDeviceFinding();
                devices.ForEach(d => d.Dispose());
            }
        }
    }
}
