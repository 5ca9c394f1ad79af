/*
 * Exercises the TCP packet interface end to end against a device program. Opening reads the
 * descriptor and the target list, and each close is reported once, whether the client or the
 * device ends the link. Commands run blocking and with callbacks in every packet version. Each
 * test opens a TcpSession with command-line options for the device and disposes it when its using
 * block ends. The reset loop instead starts the device executable under mono and reads its port
 * from the first line the program prints.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP.LowLevel;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using Xunit;

namespace CommunicationLibrary.Tests
{
    public class TcpTests
    {
        /// <summary>A caller's reply type reading two bytes; the status reply has one.</summary>
        private class TwoByteStatus : ReceiveDataInterface
        {
            public ErrorCode Error { get; set; }
            /// <summary>
            /// Indexing element 1 of a one-byte reply throws ArgumentOutOfRangeException, which J2
            /// expects the command layer to report as ErrParsingError rather than propagate or
            /// hang.
            /// </summary>
            public void DecodePacket(List<byte> data) { Error = (ErrorCode)data[1]; }
        }

        [Fact]
        public void J1_OpenReadsDescriptorAndTargetsAndNoticesBothCloses()
        {
            // The options set packet version 3 and the product name, which the following asserts
            // read back from the descriptor gathered during open.
            using (var s = new TcpSession("--version", "3", "--product", "Lamp"))
            {
                Assert.Equal("Lamp", s.EthDevice.DeviceDescriptor.ProductName);
                Assert.Equal("StandInApp", s.EthDevice.DeviceDescriptor.CommunicationProtocolIdentificator);
                Assert.Equal(3, s.EthDevice.ProtocolType);

                // The device reports two targets: the main one, running its application, and
                // number 1 of LIN type.
                List<CommTarget> targets = s.Interface.GetTargets();
                Assert.Equal(2, targets.Count);
                Assert.Equal(TargetType_t.main, targets[0].TargetType);
                Assert.Equal(TargetState_t.app, targets[0].TargetState);
                Assert.Equal(1, targets[1].TargetNumber);
                Assert.Equal(TargetType_t.LIN, targets[1].TargetType);

                int closes = 0;
                // The counter is incremented with Interlocked because a close noticed by the
                // interface may be reported on another thread.
                s.Interface.OnClose += d => Interlocked.Increment(ref closes);
                s.Interface.Close();
                Assert.Equal(1, closes);

                Assert.Equal(ErrorCode.ERR_OK, s.Interface.Open(s.EthDevice));
                // Here the device ends the link itself, so the interface must notice the drop,
                // report itself closed and fire OnClose a second time.
                s.Device.DropConnections();
                Assert.True(TcpSession.Eventually(() => closes == 2));
                Assert.False(s.Interface.IsOpen());
                // The pause gives a duplicate close event time to arrive, and the count must still
                // be two after it.
                Thread.Sleep(200);
                Assert.Equal(2, closes);

                // A raw client opens and closes a socket to the same port twice in a row, so the
                // device must keep accepting after it dropped connections.
                var raw = new EthTCPclientRaw();
                Assert.True(raw.OpenSocket(IPAddress.Parse("127.0.0.1"), s.Device.TcpPort));
                raw.CloseSocket();
                Assert.True(raw.OpenSocket(IPAddress.Parse("127.0.0.1"), s.Device.TcpPort));
                raw.CloseSocket();
            }

            // A reset drops the link while the send of its request may still be finishing; with the device
            // run as a program, as a user runs it, the drop often comes first.
            var program = Process.Start(new ProcessStartInfo("mono", System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.exe") + " --tcp 0") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                var itf = new EthTCP_APIpacketInterface(null);
                // With --tcp 0 the program chooses its own port, and its first output line is
                // split on ':' with the second field parsed as that port.
                var device = new Device_EthernetTCP { TargetIPaddress = IPAddress.Parse("127.0.0.1"), TargetPort = int.Parse(program.StandardOutput.ReadLine().Split(':')[1]), ParentCommInterface = itf };
                var api = new DeviceManagerAPI();
                int drops = 0;
                itf.OnClose += d => Interlocked.Increment(ref drops);
                // Two hundred rounds of open, read and reset raise the chance of hitting the order
                // where the drop overtakes the send. Each pass must add exactly one OnClose and
                // leave the interface closed before the next Open.
                for (int i = 0; i < 200; i++)
                {
                    Assert.Equal(ErrorCode.ERR_OK, itf.Open(device));
                    Assert.Equal(ErrorCode.ERR_OK, api.SysIndependent.Sync.HW_GUID_read(itf.GetTargets().First(), 500).Error);
                    Assert.Equal(ErrorCode.ERR_OK, api.SysIndependent.Sync.Reset_PowerOFF(itf.GetTargets().First(), new Reset_PowerOFF_Send(), 500).Error);
                    Assert.True(TcpSession.Eventually(() => drops == i + 1));
                    Assert.False(itf.IsOpen(), "open after the device dropped the link, pass " + i);
                }
            }
            finally
            {
                // Kill runs even when an assert throws, so the device program does not outlive the
                // test.
                program.Kill();
            }
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        [InlineData("3")]
        public void J2_SyncAndAsyncCommandsInEachPacketVersion(string version)
        {
            // Runs once for each packet version 1, 2 and 3; the device starts with that version
            // and the descriptor must report it.
            using (var s = new TcpSession("--version", version))
            {
                Assert.Equal(int.Parse(version), s.EthDevice.ProtocolType);
                var api = new DeviceManagerAPI();
                var status = api.SysInfoAndEvents.Sync.AppConnectionStatus(s.Main, 500);
                Assert.Equal(ErrorCode.ERR_OK, status.Error);
                Assert.Equal(AppConnectionStatus.NotConnectedToApp, status.Status);

                var done = new ManualResetEventSlim();
                AppConnectionStatus_Receive asyncStatus = null;
                // The callback receives the target and the reply; the bounded wait makes a missing
                // callback fail the test instead of hanging it.
                api.SysInfoAndEvents.Async.AppConnectionStatus(s.Main, 500, (t, r) => { asyncStatus = r; done.Set(); });
                Assert.True(done.Wait(2000));
                Assert.Equal(ErrorCode.ERR_OK, asyncStatus.Error);

                // A command code the device does not know must come back as ERR_CMD_NOT_EXIST, not
                // as a timeout.
                var unknown = new CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive>(0x1FE);
                Assert.Equal(ErrorCode.ERR_CMD_NOT_EXIST, unknown.SendSync(s.Main, new AppConnectionStatus_Send(), 500).Error);

                // A caller's decoder that throws on the reply gives a parsing error, blocking and with a callback.
                var twoBytes = System.Threading.Tasks.Task.Run(() => new CommandGeneric_Sync<AppConnectionStatus_Send, TwoByteStatus>(0x1F0).SendSync(s.Main, new AppConnectionStatus_Send(), 500));
                Assert.True(twoBytes.Wait(3000), "a throwing decoder never returned");
                Assert.Equal(ErrorCode.ErrParsingError, twoBytes.Result.Error);
                var parsed = new ManualResetEventSlim();
                new CommandGeneric_AsyncSend<AppConnectionStatus_Send, TwoByteStatus>(0x1F0).SendAsync(s.Main, new AppConnectionStatus_Send(), 500, (t, r) => { if (r.Error == ErrorCode.ErrParsingError) parsed.Set(); });
                Assert.True(parsed.Wait(2000), "a throwing decoder never called back");

                var target = s.Main;
                // After Close, a command on the kept target must return ErrTimeOut after its 300
                // ms rather than throw. A null target must also return ErrTimeOut, and it is
                // checked through Task.Run for the same reason as above.
                s.Interface.Close();
                Assert.Equal(ErrorCode.ErrTimeOut, api.SysInfoAndEvents.Sync.AppConnectionStatus(target, 300).Error);
                var noTarget = System.Threading.Tasks.Task.Run(() => api.SysIndependent.Sync.HW_GUID_read(null, 300));
                Assert.True(noTarget.Wait(3000), "a null target never returned");
                Assert.Equal(ErrorCode.ErrTimeOut, noTarget.Result.Error);
            }
        }
    }
}
