/*
 * Exercises the serial-port and Bluetooth interfaces over a pseudo-terminal pair made by socat,
 * and the Bluetooth sender over a loopback RFCOMM port. PtyPair owns the socat process, its
 * temporary folder and the StandInDevice on the far end, and disposing it tears all three down.
 * OpenExchangeClose is the common check. It opens the device, makes one status exchange through
 * the API, closes with a single OnClose, and reopens the same device object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Bluetooth.Services;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.Interface.Bluetooth;
using CommunicationLibrary.Communication.Interface.SerialPort;
using DeviceStandIn;
using Xunit;

namespace CommunicationLibrary.Tests
{
    /// <summary>A socat pty pair in a temp folder with the device stand-in on its device end; HostEnd is the library's.</summary>
    public sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// A random folder keeps the pty links of separate runs apart; Dispose deletes it together
        /// with its contents.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process _socat;
        public readonly string HostEnd;
        public readonly StandInDevice Device;

        public PtyPair()
        {
            Directory.CreateDirectory(_folder);
            HostEnd = Path.Combine(_folder, "host");
            string deviceEnd = Path.Combine(_folder, "device");
            // socat links each pty end to a fixed name inside the folder; raw mode with echo off
            // passes bytes unchanged in both directions.
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={HostEnd} pty,raw,echo=0,link={deviceEnd}") { UseShellExecute = false });
            // The links appear only after socat has started, so the device is not started until
            // both exist.
            Assert.True(TcpSession.Eventually(() => File.Exists(HostEnd) && File.Exists(deviceEnd)));
            Device = new StandInDevice("--serial", deviceEnd);
            Device.Start();
        }

        public void Dispose()
        {
            // socat is killed first and given 2 s to exit, before the device and the folder are
            // removed.
            _socat.Kill();
            _socat.WaitForExit(2000);
            Device.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    public class SerialTests
    {
        /// <summary>Opens the device on the interface, reads a status through the API, closes (OnClose once) and opens again.</summary>
        private static void OpenExchangeClose(ICommInterface iface, DeviceBase device)
        {
            Assert.Equal(ErrorCode.ERR_OK, iface.Open(device));
            // Open fills DeviceDescriptor from the device, so the product name is available right
            // after it.
            Assert.Equal("StandIn", device.DeviceDescriptor.ProductName);
            var status = new DeviceManagerAPI().SysInfoAndEvents.Sync.AppConnectionStatus(iface.GetTargets().First(), 500);
            Assert.Equal(ErrorCode.ERR_OK, status.Error);

            int closes = 0;
            // Interlocked keeps the count exact if the event is raised on another thread.
            iface.OnClose += d => Interlocked.Increment(ref closes);
            iface.Close();
            Assert.Equal(1, closes);
            Assert.False(iface.IsOpen());
            // The same device object must open again after a close.
            Assert.Equal(ErrorCode.ERR_OK, iface.Open(device));
            iface.Close();
        }

        [Fact]
        public void J7_ComPortListsOpensExchangesAndCloses()
        {
            var iface = new COM_Port_APIpacketInterface();
            var listed = iface.GetDevices();
            // GetDevices lists exactly the system's serial port names in the same order, each tied
            // back to this interface.
            Assert.Equal(SerialPort.GetPortNames(), listed.Cast<Device_COMport>().Select(d => d.Port));
            Assert.All(listed, d => Assert.Same(iface, d.ParentCommInterface));

            using (var pair = new PtyPair())
            {
                OpenExchangeClose(iface, new Device_COMport { Port = pair.HostEnd, ParentCommInterface = iface });
            }
            // Opening a missing port fails with ErrInternalFailed instead of throwing.
            Assert.Equal(ErrorCode.ErrInternalFailed, iface.Open(new Device_COMport { Port = "/nonexistent/ttyS99" }));
        }

        [Fact]
        public void J8_BluetoothLinkOpensOnItsPortAndListsNothingUnderMono()
        {
            var iface = new Bluetooth_APIpacketInterface();
            // No Bluetooth devices are listed here, yet a device given a port still opens over it.
            Assert.Empty(iface.GetDevices());
            using (var pair = new PtyPair())
            {
                OpenExchangeClose(iface, new Device_Bluetooth { Port = pair.HostEnd, ParentCommInterface = iface });
            }
        }

        [Fact]
        public void J9_SenderListsPeersAndSendsText()
        {
            using (var device = new StandInDevice("--rfcomm", "0"))
            {
                // Start returns listening addresses; the port is the text after the last colon of
                // the first one.
                string port = device.Start()[0].Split(':').Last();
                // The environment variable is process-wide, so the finally block clears it even
                // when an assertion fails.
                Environment.SetEnvironmentVariable("INTHEHAND_PEERS", "0010A5B0C0D1=StandIn@127.0.0.1:" + port);
                try
                {
                    var sender = new SenderBluetoothService();
                    var peer = Assert.Single(sender.GetDevices().Result);
                    Assert.Equal("StandIn", peer.DeviceInfo.DeviceName);
                    Assert.Equal("0010A5B0C0D1", peer.DeviceInfo.DeviceAddress.ToString());

                    Assert.True(sender.Send(peer, "grüße 1").Result);
                    Assert.True(TcpSession.Eventually(() => device.RfcommTexts.Contains("grüße 1")));
                    Assert.Throws<ArgumentNullException>(() => sender.Send(peer, "").GetAwaiter().GetResult());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("INTHEHAND_PEERS", null);
                }
            }
        }
    }
}
