/*
 * Covers the system-level commands against devices opened by TcpSession: descriptor and GUID
 * reads, the command lock, the app connection state, device events, target lists and the interface
 * pool. Several tests change device state in a fixed order and read it back after each step, so
 * the order of calls inside a test matters. Asynchronous replies and events arrive on other
 * threads. Their results are therefore awaited with ManualResetEventSlim or TcpSession.Eventually
 * before the assertions run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.APIextensions.CMD_Lock;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using DeviceStandIn;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.PacketEvent;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SysCMD_Targets;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using Xunit;

namespace CommunicationLibrary.Tests
{
    public class SystemTests
    {
        [Fact]
        public void J11_DescriptorGuidLockUnlockAndReset()
        {
            using (var s = new TcpSession("--product", "Meter"))
            {
                var api = new DeviceManagerAPI();
                var descriptor = api.SysIndependent.Sync.ReadDeviceDescriptor(s.Main, 500);
                Assert.Equal(ErrorCode.ERR_OK, descriptor.Error);
                // The product name given on the device's command line comes back in the
                // descriptor.
                Assert.Equal("Meter", descriptor.ProductName);
                var guid = api.SysIndependent.Sync.HW_GUID_read(s.Main, 500);
                Assert.Equal(s.Device.HwGuid, guid.GUID);

                var cmdLock = new CMDlock(api.SysIndependent.Sync);
                // While locked, other commands are refused with ERR_CMD_LOCKED instead of being
                // executed.
                Assert.Equal(ErrorCode.ERR_OK, cmdLock.LockCommands(s.Main));
                Assert.Equal(ErrorCode.ERR_CMD_LOCKED, api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500).Error);
                var wrong = new CMDsetUnlock_Send { ProtocolIdentifier = "Other", CMDsetRevision = "1.0" };
                // An unlock with a protocol identifier the device does not expect fails and leaves
                // the lock in place.
                Assert.NotEqual(ErrorCode.ERR_OK, api.SysIndependent.Sync.CMDsetUnlock(s.Main, wrong, 500).Error);
                Assert.Equal(ErrorCode.ERR_CMD_LOCKED, api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500).Error);
                // Unlocking through CMDlock succeeds, and commands answer normally again.
                Assert.Equal(ErrorCode.ERR_OK, cmdLock.UnlockCommands(s.Main));
                Assert.Equal(ErrorCode.ERR_OK, api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500).Error);

                var closed = new ManualResetEventSlim();
                // The handler is registered before the reset so that a close raised quickly is not
                // missed.
                s.Interface.OnClose += d => closed.Set();
                // Resetting into the bootloader makes the interface report a close through
                // OnClose.
                var reset = api.SysIndependent.Sync.Reset_PowerOFF(s.Main, new Reset_PowerOFF_Send { State = Reset_PowerOFFstate.bootloader }, 500);
                Assert.Equal(ErrorCode.ERR_OK, reset.Error);
                Assert.True(closed.Wait(3000));
                // Reopening the same device object reads its descriptor anew, which now names the
                // "BootCMD" protocol.
                Assert.Equal(ErrorCode.ERR_OK, s.Interface.Open(s.EthDevice));
                Assert.Equal("BootCMD", s.EthDevice.DeviceDescriptor.CommunicationProtocolIdentificator);
            }
        }

        [Fact]
        public void J12_ApplicationConnectStatusDisconnectDestroy()
        {
            using (var s = new TcpSession())
            {
                var api = new DeviceManagerAPI();
                Assert.Equal(ErrorCode.ERR_OK, api.SysInfoAndEvents.Sync.AppConnect(s.Main, new AppConnect_Send { state = AppConnectState.Connect }, 500).Error);
                Assert.Equal(AppConnectionStatus.ConnectedToApp, api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500).Status);

                var done = new ManualResetEventSlim();
                AppConnect_Receive disconnect = null;
                // The disconnect goes through the asynchronous API, and the status is read only
                // after its callback has run.
                api.SysInfoAndEvents.Async.AppConnect(s.Main, new AppConnect_Send { state = AppConnectState.Disconnect }, 500, (t, r) => { disconnect = r; done.Set(); });
                Assert.True(done.Wait(2000));
                Assert.Equal(ErrorCode.ERR_OK, disconnect.Error);
                Assert.Equal(AppConnectionStatus.NotConnectedToApp, api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500).Status);

                // The reply is not checked; this only restores a connection for
                // DestroyAppConnection to end.
                api.SysInfoAndEvents.Sync.AppConnect(s.Main, new AppConnect_Send { state = AppConnectState.Connect }, 500);
                Assert.Equal(ErrorCode.ERR_OK, api.SysInfoAndEvents.Sync.DestroyAppConnection(s.Main, 500).Error);
                Assert.Equal(AppConnectionStatus.NotConnectedToApp, api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500).Status);
            }
        }

        [Fact]
        public void J13_EachKindOfEventReachesItsHandlerUntilUnregistered()
        {
            using (var s = new TcpSession())
            {
                var events = new DeviceManagerAPI().systemInfoAndEvents_Events;
                ButtonEvent_Receive button = null;
                PowerOffEvent_Receive powerOff = null;
                NotifyEvent_Receive notify = null;
                CommandGeneric_Event<ButtonEvent_Receive>.DlgOnAsyncDataReceived onButton = (t, r) => button = r;
                CommandGeneric_Event<PowerOffEvent_Receive>.DlgOnAsyncDataReceived onPowerOff = (t, r) => powerOff = r;
                CommandGeneric_Event<NotifyEvent_Receive>.DlgOnAsyncDataReceived onNotify = (t, r) => notify = r;
                var target = s.Main;
                events.RegisterButtonEvent(target, onButton);
                events.RegisterPowerOffEvent(target, onPowerOff);
                events.RegisterNotificationEvent(target, onNotify);

                // Input feeds a button press to the device as text, SendEvent raises the power-off
                // event directly, and destroying the app connection triggers the notification.
                s.Device.Input("button 2 1");
                s.Device.SendEvent(0x1F2, 0, new byte[] { 1 });
                new DeviceManagerAPI().SysInfoAndEvents.Sync.DestroyAppConnection(target, 500);
                // Events arrive asynchronously, so the test polls until all three handlers have
                // run.
                Assert.True(TcpSession.Eventually(() => button != null && powerOff != null && notify != null));
                Assert.Equal(2, button.Index);
                Assert.Equal(ButtonEventType.Pressed, button.EventType);
                Assert.Equal(PowerOffReasonType.LowVoltage, powerOff.PowerOffReason);
                Assert.Equal(NotifyCodeType.AppConnectionDestroyed, notify.NotifyCode);
                // The notification message carries the code's name as text.
                Assert.Equal("AppConnectionDestroyed", notify.Message);

                events.UnregisterButtonEvent(target, onButton);
                events.UnregisterPowerOffEvent(target, onPowerOff);
                events.UnregisterNotificationEvent(target, onNotify);
                // Resetting the variables makes any delivery after unregistering visible.
                button = null; powerOff = null; notify = null;
                s.Device.Input("button 2 0");
                s.Device.SendEvent(0x1F2, 0, new byte[] { 0 });
                // Nothing is awaited here, so a fixed pause gives late events time to arrive
                // before the nulls are checked.
                Thread.Sleep(300);
                Assert.Null(button);
                Assert.Null(powerOff);

                // A handler given twice in one registration is unregistered without taking another one along.
                events.RegisterButtonEvent(target, onButton + onButton);
                events.RegisterPowerOffEvent(target, onPowerOff);
                events.UnregisterButtonEvent(target, onButton);
                s.Device.SendEvent(0x1F2, 0, new byte[] { 1 });
                // powerOff is still null from the reset above, so only the power-off handler that
                // remains registered can set it.
                Assert.True(TcpSession.Eventually(() => powerOff != null), "the power-off registration was dropped");
            }
        }

        [Fact]
        public void J14_TargetsFromInterfaceAndCommandSet()
        {
            using (var s = new TcpSession())
            {
                var targets = s.Interface.GetTargets();
                // The default session has two targets, main and LIN, both in the application
                // state.
                Assert.Equal(new[] { TargetType_t.main, TargetType_t.LIN }, targets.Select(t => t.TargetType).ToArray());
                Assert.Equal(new[] { TargetState_t.app, TargetState_t.app }, targets.Select(t => t.TargetState).ToArray());
                // A target equal on interface, device and number is found in a set, whatever its state.
                var booting = s.Main.Clone();
                booting.TargetState = TargetState_t.bootloader;
                Assert.Contains(booting, new HashSet<CommTarget>(targets));

                var reply = new SysCMD_Targets_Sync().GetTargets(s.Main, 500);
                Assert.Equal(ErrorCode.ERR_OK, reply.Error);
                // The command's own target list matches the interface's two targets.
                Assert.Equal(new byte[] { 0, 1 }, reply.Target.Select(t => t.TargetIndex).ToArray());
                Assert.Equal(new byte[] { 1, 2 }, reply.Target.Select(t => t.TargetType).ToArray());

                var done = new ManualResetEventSlim();
                GetTargets_Receive asyncReply = null;
                new SysCMD_Targets_Async().GetTargets(s.Main, 500, (t, r) => { asyncReply = r; done.Set(); });
                Assert.True(done.Wait(2000));
                // The asynchronous variant returns the same two targets.
                Assert.Equal(2, asyncReply.Target.Count);
            }
        }

        [Fact]
        public void TargetsInPacketVersion2AreOnlyTheMainTarget()
        {
            using (var s = new TcpSession("--version", "2"))
            {
                var target = Assert.Single(s.Interface.GetTargets());
                Assert.Equal(TargetType_t.main, target.TargetType);
                Assert.Equal(TargetState_t.app, target.TargetState);
            }
        }
        [Fact]
        public void J16_PoolOpensTwoDevicesEachOnItsOwnInterface()
        {
            using (var first = StandIns.Start("--tcp", "0", "--product", "First"))
            using (var second = StandIns.Start("--tcp", "0", "--product", "Second"))
            {
                var baseInterface = new EthTCP_APIpacketInterface(null);
                // The pool takes the base interface and opens each device on an interface of its
                // own, replacing each device's ParentCommInterface.
                var pool = new APIpacketInterface_pool(baseInterface);
                var devices = new List<DeviceBase>
                {
                    new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse("127.0.0.1"), TargetPort = first.TcpPort, ParentCommInterface = baseInterface },
                    new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse("127.0.0.1"), TargetPort = second.TcpPort, ParentCommInterface = baseInterface },
                    null
                };
                var opened = pool.Open(devices);
                // Results come back in input order, and the null entry yields ErrInternalFailed
                // without stopping the other opens.
                Assert.Equal(new[] { ErrorCode.ERR_OK, ErrorCode.ERR_OK, ErrorCode.ErrInternalFailed }, opened.Select(r => r.error).ToArray());
                Assert.NotSame(devices[0].ParentCommInterface, devices[1].ParentCommInterface);

                // Closing a device the pool never opened closes no other device.
                var stranger = new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse("127.0.0.1"), TargetPort = 1, ParentCommInterface = baseInterface };
                // A device the pool never opened gives ErrNotAvailable.
                Assert.Equal(ErrorCode.ErrNotAvailable, pool.Close(stranger));
                Assert.True(pool.IsOpen(devices[0]) && pool.IsOpen(devices[1]));

                // Two target queries at once each get both devices' targets.
                var queries = new[] { Task.Run(() => pool.GetTargets()), Task.Run(() => pool.GetTargets()) };
                // Each device reports two targets, so both concurrent queries see four.
                Assert.All(queries, q => Assert.Equal(4, q.Result.Count));
                var targets = queries[0].Result;
                // OrderBy makes the check independent of the order in which the devices report.
                Assert.Equal(new[] { "First", "Second" }, targets.Where(t => t.TargetNumber == 0).Select(t => t.Device.DeviceDescriptor.ProductName).OrderBy(n => n).ToArray());

                // Close without an argument closes every device the pool opened.
                pool.Close();
                Assert.False(pool.IsOpen(devices[0]));
                Assert.False(pool.IsOpen(devices[1]));
            }
        }
    }
}
