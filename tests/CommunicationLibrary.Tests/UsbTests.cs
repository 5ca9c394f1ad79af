/*
 * Tests the USB packet interface through a libusb layer whose bus is read from the
 * MONOLIBUSB_DEVICES environment variable, with entries of the form VID:PID@host:port. OnBus sets
 * that variable for one body and restores it afterwards, so each check sees only the devices it
 * lists. One test lists, opens, exchanges with and closes a device program. The other checks open
 * failures when the port accepts but never answers and when nothing listens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.Interface.USB;
using CommunicationLibrary.Communication.Interface.USB.LowLevel;
using DeviceStandIn;
using Xunit;

namespace CommunicationLibrary.Tests
{
    /// <summary>USB under Mono: the libusb path over the MonoLibUsb replacement's bus (MONOLIBUSB_DEVICES).</summary>
    public class UsbTests
    {
        private const ushort Vid = 0x04D8, Pid = 0xF123;

        /// <summary>
        /// Builds an interface that matches only the given PID under the fixed VID; J10 passes
        /// 0x0001 to show that a non-matching PID finds nothing.
        /// </summary>
        private static USB_APIpacketInterface Usb(ushort pid = Pid)
        {
            return new USB_APIpacketInterface(new List<USB_VID_PID> { new USB_VID_PID(Vid, pid) });
        }

        /// <summary>Runs body with the bus listing the given devices, then restores the variable.</summary>
        private static void OnBus(string devices, Action body)
        {
            var saved = Environment.GetEnvironmentVariable("MONOLIBUSB_DEVICES");
            Environment.SetEnvironmentVariable("MONOLIBUSB_DEVICES", devices);
            try
            {
                body();
            }
            finally
            {
                // Restoring in finally puts back the earlier value, or removes the variable if it
                // was unset, even when an assert in body throws.
                Environment.SetEnvironmentVariable("MONOLIBUSB_DEVICES", saved);
            }
        }

        [Fact]
        public void J10_ListOpenExchangeCloseAndNoticeTheDeviceGoing()
        {
            // A malformed list yields no devices rather than an exception.
            OnBus("not a device list", () => Assert.Empty(Usb().GetDevices()));
            using (var device = new StandInDevice("--product", "UsbLamp", "--usb", "0"))
            {
                device.Start();
                OnBus("04D8:F123@127.0.0.1:" + device.UsbPort, () =>
                {
                    var usb = Usb();
                    var dev = Assert.IsType<Device_USB>(Assert.Single(usb.GetDevices()));
                    // The single listed device gets the port name usbdev1.1, and its VID and PID
                    // come from the list entry.
                    Assert.Equal("usbdev1.1", dev.Port);
                    Assert.Equal(Vid, dev.VID);
                    Assert.Equal(Pid, dev.PID);
                    Assert.Empty(Usb(0x0001).GetDevices());

                    int closes = 0;
                    usb.OnClose += d => Interlocked.Increment(ref closes);
                    Assert.Equal(ErrorCode.ERR_OK, usb.Open(dev));
                    Assert.Equal("UsbLamp", dev.DeviceDescriptor.ProductName);
                    var status = new DeviceManagerAPI().SysInfoAndEvents.Sync.AppConnectionStatus(usb.GetTargets().First(), 500);
                    Assert.Equal(ErrorCode.ERR_OK, status.Error);
                    usb.Close();
                    Assert.Equal(1, closes);

                    Assert.Equal(ErrorCode.ERR_OK, usb.Open(dev));
                    // Disposing the device while the interface is open must be detected as a drop,
                    // firing OnClose a second time and leaving the interface closed.
                    device.Dispose();
                    Assert.True(TcpSession.Eventually(() => closes == 2));
                    Assert.False(usb.IsOpen());
                });
            }
        }

        [Fact]
        public void OpenFailsWhenNothingIsThereOrNothingAnswers()
        {
            // Port 0 picks a free port; the listener is started but its connections are never read
            // or answered, so an open reaches the port yet gets no reply.
            var silent = new TcpListener(IPAddress.Parse("127.0.0.1"), 0);
            silent.Start();
            try
            {
                OnBus("04D8:F123@127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port, () =>
                {
                    var usb = Usb();
                    var dev = (Device_USB)usb.GetDevices().Single();
                    Assert.Equal(ErrorCode.ErrTimeOut, usb.Open(dev));
                    Assert.False(usb.IsOpen());
                    // A link whose error handler closes it, on the link's own thread, still ends and reports closed.
                    var vdx = new UsbVdx();
                    var vdxClosed = new ManualResetEventSlim();
                    vdx.OnUsBcommunicationError += vdx.Close;
                    vdx.OnUsBcommunicationClosed += vdxClosed.Set;
                    // Open succeeds because the connection is made; the error handler's Close, run
                    // on the link's own thread, must still raise the closed event within three
                    // seconds.
                    Assert.True(vdx.Open(dev.Port));
                    Assert.True(vdxClosed.Wait(3000));
                    Assert.False(vdx.IsConnected);
                    // With the listener stopped nothing accepts the connection, and that failure
                    // must report ErrInternalFailed instead of a timeout.
                    silent.Stop();
                    Assert.Equal(ErrorCode.ErrInternalFailed, usb.Open(dev));
                });
            }
            finally
            {
                // Stop runs again here in case an assert threw before the earlier call.
                silent.Stop();
            }
        }
    }
}
