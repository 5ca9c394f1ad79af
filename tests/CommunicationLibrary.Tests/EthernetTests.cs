using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP_TLS.LowLevel;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.UDPmultiConnection;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using DeviceStandIn;
using Xunit;

namespace CommunicationLibrary.Tests
{
    /// <summary>Discovery (always to UDP 50000, so those tests bind it), DPSTP over UDP, the shared UDP socket, TLS.</summary>
    public class EthernetTests
    {
        /// <summary>
        /// Serves both as the address the finder searches on and as the target and local adapter of
        /// hand-built device records.
        /// </summary>
        private static readonly IPAddress Loopback = IPAddress.Parse("127.0.0.1");
        /// <summary>
        /// Shared by every test through Status.
        /// </summary>
        private static readonly DeviceManagerAPI Api = new DeviceManagerAPI();

        /// <summary>A request whose payload is given bytes.</summary>
        private class Payload : SendDataInterface
        {
            /// <summary>
            /// CodePacket hands this list back unchanged as the request payload, so a test can send
            /// a payload of any length and content.
            /// </summary>
            public List<byte> Data;
            public List<byte> CodePacket() => Data;
        }

        /// <summary>
        /// Sends the app-connection-status query to the interface's first target with a 500 ms
        /// timeout; tests use its Error as a liveness check and its Status to tell which device
        /// answered.
        /// </summary>
        private static AppConnectionStatus_Receive Status(ICommInterface iface)
        {
            return Api.SysInfoAndEvents.Sync.AppConnectionStatus(iface.GetTargets().First(), 500);
        }

        [Fact]
        public void J3_FinderListsStandInOverUdpAndTcpAndNoticesNewAndVanishedDevices()
        {
            // Discovery on UDP 50000, an OS-chosen TCP port, and a product name, part size of 100
            // and keep-alive of 800, all of which come back in the device infos checked below.
            var device = StandIns.Start("--udp", "50000", "--tcp", "0", "--product", "Finder", "--part-size", "100", "--keepalive", "800");
            var finder = new Eth_DPSTPdeviceFinder(300);
            // The counters are changed only with Interlocked, so each increment from an event
            // handler is atomic.
            int found = 0, removed = 0;
            finder.OnNewDeviceDetected += l => Interlocked.Increment(ref found);
            finder.OnDeviceRemoved += l => Interlocked.Increment(ref removed);
            try
            {
                Assert.True(finder.StartDeviceFinding(Loopback));
                Assert.True(TcpSession.Eventually(() => finder.GetAvailableDevices().Count == 2));
                // Waits through further discovery rounds so the next checks show that repeated
                // replies neither add infos nor raise another new-device event; found is 1
                // although there are two infos, because the handler counts events, not list
                // entries.
                Thread.Sleep(700);
                var devices = finder.GetAvailableDevices();
                Assert.Equal(2, devices.Count);
                Assert.Equal(1, found);
                Assert.All(devices, d => Assert.Equal("Finder", d.Name));
                Assert.All(devices, d => Assert.Equal(device.DiscoveryGuid, d.Guid));
                Assert.All(devices, d => Assert.Equal(FWstate_t.App, d.FWstate));
                var udp = Assert.IsType<Eth_DeviceInfoUDP_DPSTP>(devices.Single(d => d is Eth_DeviceInfoUDP_DPSTP));
                // The casts make both arrays hold boxed ints and a uint, so element-wise Equals
                // compares values: port 50000, part size 100, keep-alive 800.
                Assert.Equal(new object[] { 50000, 100, 800u }, new object[] { (int)udp.Port, (int)udp.MaxUDPPacketSize, udp.ActivityRequestPeriodTimeout });
                var tcp = Assert.IsType<Eth_DeviceInfoTCP>(devices.Single(d => d is Eth_DeviceInfoTCP));
                Assert.Equal(device.TcpPort, tcp.Port);

                var tcpDevice = (Device_EthernetTCP)new EthTCP_APIpacketInterface(finder).GetDevices().Single();
                Assert.Equal(new object[] { Loopback, device.TcpPort }, new object[] { tcpDevice.TargetIPaddress, tcpDevice.TargetPort });

                // Equal infos hash alike: separate GUID arrays, other miss counts, close timeout or reserved byte.
                var copies = finder.GetAvailableDevices();
                // NotResponseCount is raised on the copies only; the originals keep theirs.
                copies.ForEach(d => d.NotResponseCount += 5);
                copies.OfType<Eth_DeviceInfoTCP>().Single().ServerCloseTimeout++;
                copies.OfType<Eth_DeviceInfoTCP>().Single().ReservedFlag++;
                copies.OfType<Eth_DeviceInfoUDP_DPSTP>().Single().ReservedFlag++;
                // A count of 2, not 4, means each changed copy equals and hashes like its
                // original, so none of the changed fields takes part in equality.
                Assert.Equal(2, new HashSet<Eth_DeviceInfoBase>(devices.Concat(copies)).Count);

                // A reply with the known UDP option and a new TCP port adds the new one.
                device.TcpPort++;
                // The UDP info is unchanged and raises nothing; the TCP info with the new port
                // counts as a new device (found 1 to 2) and the old port's info as removed
                // (removed 0 to 1).
                Assert.True(TcpSession.Eventually(() => found == 2 && removed == 1));
                Assert.Equal(device.TcpPort, finder.GetAvailableDevices().OfType<Eth_DeviceInfoTCP>().Single().Port);

                device.Dispose();
                Assert.True(TcpSession.Eventually(() => removed == 2));
                Assert.Empty(finder.GetAvailableDevices());
            }
            finally
            {
                finder.StopDeviceFinding();
                device.Dispose();
            }
        }

        [Theory]
        [InlineData("1")]
        [InlineData("3")]
        public void J4_UdpSessionCarriesMessagesInPartsAndStaysOpenOverKeepAlive(string version)
        {
            // Runs for packet versions 1 and 3; the 24-byte part size makes a 100-byte payload
            // span several UDP parts, and the 400 ms keep-alive is checked later.
            using (var device = StandIns.Start("--udp", "50000", "--version", version, "--part-size", "24", "--keepalive", "400"))
            {
                var finder = StandIns.StartFinder(1);
                var iface = new EthUDP_APIpacketInterface(finder);
                try
                {
                    var udpDevice = (Device_EthernetUDP)iface.GetDevices().Single();
                    int closes = 0;
                    iface.OnClose += d => Interlocked.Increment(ref closes);
                    Assert.Equal(ErrorCode.ERR_OK, iface.Open(udpDevice));
                    Assert.Equal("StandIn", udpDevice.DeviceDescriptor.ProductName);
                    Assert.Equal(int.Parse(version), udpDevice.ProtocolType);

                    var large = new CommandGeneric_Sync<Payload, AppConnectionStatus_Receive>(0x1FE);
                    var payload = new Payload { Data = Enumerable.Range(0, 100).Select(i => (byte)i).ToList() };
                    Assert.Equal(ErrorCode.ERR_CMD_NOT_EXIST, large.SendSync(iface.GetTargets().First(), payload, 500).Error);

                    // 2500 ms spans more than six 400 ms keep-alive periods; no close and a
                    // working status query afterwards show keep-alive held the session open.
                    Thread.Sleep(2500);
                    Assert.Equal(0, closes);
                    Assert.Equal(ErrorCode.ERR_OK, Status(iface).Error);

                    // An explicit Close raises OnClose exactly once.
                    iface.Close();
                    Assert.False(iface.IsOpen());
                    Assert.Equal(1, closes);

                    // The device is still found in a set once its payload limit changes, which Equals ignores.
                    var devices = new HashSet<Device_EthernetUDP> { udpDevice };
                    // The set keeps the device in the bucket for its old hash, so Contains finds
                    // it only if the payload limit plays no part in the hash or Equals.
                    udpDevice.MaxDataPayloadInOneUDPpacket = 538;
                    Assert.Contains(udpDevice, devices);
                }
                finally
                {
                    // On the success path this follows the earlier Close; the finder is stopped
                    // either way.
                    iface.Close();
                    finder.StopDeviceFinding();
                }
            }
        }

        [Fact]
        public void UdpKeepAliveClosesTheSessionWhenTheDeviceFallsSilent()
        {
            // UDP port 0 lets the OS choose the port, so there is no discovery and the device
            // record is filled in by hand.
            var device = StandIns.Start("--udp", "0");
            // No finder: the device below names this interface as its parent directly.
            var iface = new EthUDP_APIpacketInterface(null);
            var udpDevice = new Device_EthernetUDP
            {
                IPaddress = Loopback, Port = device.UdpPort, IPaddressLocalNetworkAdapter = Loopback, MaxDataPayloadInOneUDPpacket = 538,
                ActivityRequestPeriodTimeout = 400, ActivityRequestPeriodTimeoutUse = true, ParentCommInterface = iface
            };
            int closes = 0;
            iface.OnClose += d => Interlocked.Increment(ref closes);
            Assert.Equal(ErrorCode.ERR_OK, iface.Open(udpDevice));
            device.Dispose();
            Assert.True(TcpSession.Eventually(() => closes == 1, 4000));
            Assert.False(iface.IsOpen());
        }

        [Fact]
        public void KeepAliveInPacketVersion1KeepsTcpAndSharedUdpLinksOpen()
        {
            // A TCP and a UDP endpoint on OS-chosen ports, both speaking packet version 1, so
            // keep-alive is tested in that version.
            using (var device = StandIns.Start("--tcp", "0", "--udp", "0", "--version", "1"))
            {
                var tcp = new EthTCP_APIpacketInterface(null);
                var tcpDevice = new Device_EthernetTCP { TargetIPaddress = Loopback, TargetPort = device.TcpPort, KeepAliveInterval = 400, KeepAliveIntervalUse = true, ParentCommInterface = tcp };
                // A child of a shared UDP socket, built without a finder.
                var shared = new Eth_MultiDPSTPoverUDP(null).CreateChildInterface();
                var udpDevice = new Device_MultiEthernetUDP
                {
                    IPaddress = Loopback, Port = device.UdpPort, IPaddressLocalNetworkAdapter = Loopback, MaxDataPayloadInOneUDPpacket = 538,
                    ActivityRequestPeriodTimeout = 400, ActivityRequestPeriodTimeoutUse = true, ParentCommInterface = shared
                };
                int closes = 0;
                tcp.OnClose += d => Interlocked.Increment(ref closes);
                shared.OnClose += d => Interlocked.Increment(ref closes);
                try
                {
                    Assert.Equal(ErrorCode.ERR_OK, tcp.Open(tcpDevice));
                    Assert.Equal(ErrorCode.ERR_OK, shared.Open(udpDevice));
                    // One counter serves both links, so a close on either during these 2500 ms
                    // (several 400 ms keep-alive intervals) fails the test.
                    Thread.Sleep(2500);
                    Assert.Equal(0, closes);
                    Assert.Equal(ErrorCode.ERR_OK, Status(tcp).Error);
                    Assert.Equal(ErrorCode.ERR_OK, Status(shared).Error);
                }
                finally
                {
                    tcp.Close();
                    shared.Close();
                }
            }
        }

        [Fact]
        public void J5_TwoChildrenOfOneSharedSocketEachGetTheirOwnDevicesReplies()
        {
            // Alpha listens on 50000, where discovery goes, so the finder sees it; Beta gets an
            // OS-chosen port and is described by hand below.
            using (var alpha = StandIns.Start("--udp", "50000", "--product", "Alpha"))
            using (var beta = StandIns.Start("--udp", "0", "--product", "Beta"))
            {
                var finder = StandIns.StartFinder(1);
                var shared = new Eth_MultiDPSTPoverUDP(finder);
                var first = shared.CreateChildInterface();
                var second = shared.CreateChildInterface();
                try
                {
                    var alphaDevice = (Device_MultiEthernetUDP)first.GetDevices().Single();
                    var betaDevice = new Device_MultiEthernetUDP
                    {
                        IPaddress = Loopback, Port = beta.UdpPort, IPaddressLocalNetworkAdapter = Loopback, MaxDataPayloadInOneUDPpacket = 538, ParentCommInterface = second
                    };
                    Assert.Equal(ErrorCode.ERR_OK, first.Open(alphaDevice));
                    Assert.Equal(ErrorCode.ERR_OK, second.Open(betaDevice));
                    // Equal local ports show both children send and receive through the one shared
                    // socket.
                    Assert.Equal(alphaDevice.LocalPort, betaDevice.LocalPort);
                    Assert.Equal("Alpha", alphaDevice.DeviceDescriptor.ProductName);
                    Assert.Equal("Beta", betaDevice.DeviceDescriptor.ProductName);

                    // Only Beta reports a connected app, so the differing statuses show that each
                    // child gets its own device's reply and not the other's.
                    beta.AppConnected = true;
                    Assert.Equal(AppConnectionStatus.NotConnectedToApp, Status(first).Status);
                    Assert.Equal(AppConnectionStatus.ConnectedToApp, Status(second).Status);

                    // Closing one child leaves the shared socket working for the other.
                    first.Close();
                    Assert.False(first.IsOpen());
                    Assert.Equal(AppConnectionStatus.ConnectedToApp, Status(second).Status);

                    // A device is still found in a set once its payload limit and keep-alive settings change, which Equals ignores.
                    var devices = new HashSet<Device_MultiEthernetUDP> { alphaDevice };
                    alphaDevice.MaxDataPayloadInOneUDPpacket = 24;
                    alphaDevice.ActivityRequestPeriodTimeout = 100;
                    alphaDevice.ActivityRequestPeriodTimeoutUse = !alphaDevice.ActivityRequestPeriodTimeoutUse;
                    Assert.Contains(alphaDevice, devices);
                }
                finally
                {
                    first.Close();
                    second.Close();
                    finder.StopDeviceFinding();
                }
            }
        }

        /// <summary>
        /// Discovery reaches the device through a relay on port 50000 that passes on discovery datagrams only,
        /// so the reply's source port is not the data port the device advertises.
        /// </summary>
        [Fact]
        public void SharedUdpSocketSendsToTheAdvertisedDataPort()
        {
            using (var device = StandIns.Start("--udp", "0"))
            using (var relay = new UdpClient(new IPEndPoint(IPAddress.Any, 50000)))
            {
                // A background thread, so it never keeps the test process alive; disposing the
                // relay makes Receive throw, which ends the loop through the empty catch.
                new Thread(() =>
                {
                    var asker = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var datagram = relay.Receive(ref from);
                            // Only datagrams whose first byte is 0xFF are passed on; anything else
                            // is dropped.
                            if (datagram[0] != 0xFF)
                            {
                                continue;
                            }
                            bool reply = from.Port == device.UdpPort;
                            asker = reply ? asker : from;
                            relay.Send(datagram, datagram.Length, reply ? asker : new IPEndPoint(Loopback, device.UdpPort));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
                var finder = StandIns.StartFinder(1);
                var child = new Eth_MultiDPSTPoverUDP(finder).CreateChildInterface();
                try
                {
                    var udpDevice = (Device_MultiEthernetUDP)child.GetDevices().Single();
                    // The device's port is the one it advertises, not 50000, where the reply came
                    // from.
                    Assert.Equal(device.UdpPort, udpDevice.Port);
                    // Opening succeeds only if the shared socket sends to that advertised data
                    // port, which the relay does not forward for non-discovery datagrams.
                    Assert.Equal(ErrorCode.ERR_OK, child.Open(udpDevice));
                }
                finally
                {
                    child.Close();
                    finder.StopDeviceFinding();
                }
            }
        }

        [Fact]
        public void J6_TlsClientAuthenticatesTheStandInAndExchangesFrames()
        {
            // TLS on an OS-chosen port; the product name is looked for in the reply data below.
            using (var device = StandIns.Start("--tls", "0", "--product", "Secure"))
            {
                var tls = new EthTCP_TLSraw();
                try
                {
                    Assert.True(tls.OpenSocket(Loopback, device.TlsPort, 1000));
                    Assert.True(tls.AuthenticateServer(4000));
                    // A version-1 request with command 0x81, identifier 7 and no data, coded into
                    // a byte stream; the reply is taken only as a Packet_v3.
                    var request = new PacketByteStreamCreator().CreateCodedPacket(new Packet_v1 { Command = 0x81, DataIdentificator = 7, Data = new List<byte>() });
                    Assert.True(tls.SendData(request, 0, request.Length, 1000));

                    Packet_v3 reply = null;
                    var receiver = new PacketReceiver();
                    receiver.OnPacketReceived += p => reply = p as Packet_v3;
                    // Up to 10 reads, each fed byte by byte into the receiver, so a reply split
                    // across reads is still assembled; the loop ends as soon as a full v3 packet
                    // is decoded.
                    for (int reads = 0; reply == null && reads < 10; reads++)
                    {
                        Assert.True(tls.ReadData(out byte[] buffer, 1024, out int count, 2000));
                        buffer.Take(count).ToList().ForEach(receiver.ReceivingProcessDecodingInputStream);
                    }
                    // The reply echoes command 0x81 and identifier 7 with error code 0.
                    Assert.Equal(new object[] { 0x81u, (ushort)7, (byte)0 }, new object[] { reply.Command, reply.DataIdentificator, reply.ErrorCode });
                    // The reply bytes, read as characters, must contain the product name.
                    Assert.Contains("Secure", new string(reply.Data.Select(b => (char)b).ToArray()));

                    // Reconnecting after a close, here with OpenSocket's default timeout, must
                    // work and authenticate again.
                    tls.CloseSocket();
                    Assert.True(tls.OpenSocket(Loopback, device.TlsPort));
                    Assert.True(tls.AuthenticateServer(4000));
                }
                finally
                {
                    tls.CloseSocket();
                }
            }

            // Built but not started, so its certificate can be swapped before Start;
            // authentication against this certificate must fail.
            using (var untrusted = new StandInDevice("--tls", "0"))
            {
                untrusted.TlsCertificate = StandInDevice.LoadCertificate(typeof(EthernetTests).Assembly, "untrusted-tls.pfx");
                untrusted.Start();
                var tls = new EthTCP_TLSraw();
                Assert.True(tls.OpenSocket(Loopback, untrusted.TlsPort, 1000));
                Assert.False(tls.AuthenticateServer(4000));
                tls.CloseSocket();
            }
        }
    }
}
