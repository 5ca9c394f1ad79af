// Stand-in for the device's UDP side: one socket bound to 0.0.0.0:port answers discovery requests and
// carries DPSTP data messages, each one raw packet split into parts (and joined from them) by the
// 10-byte part header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.Utils.Variables;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>Largest part payload the device advertises and sends (MaxUDPPacketSize).</summary>
        public ushort MaxPartSize = 538;
        /// <summary>Keep-alive timeout advertised in the UDP and TCP options (0 = none).</summary>
        public uint KeepAliveTimeout = 2000;
        public int UdpPort;
        public byte[] DiscoveryGuid => HwGuid.Concat(new byte[] { 0 }).ToArray();

        private UdpClient _udp;
        private readonly Dictionary<IPEndPoint, DatagramLink> _datagramLinks = new Dictionary<IPEndPoint, DatagramLink>();
        private int _dataId;

        /// <summary>
        /// Binds 0.0.0.0:port (0 picks a free port); returns the port. Several stand-ins on one host may share the
        /// discovery port: each receives the broadcast request (unicast data then reaches only one of them).
        /// </summary>
        public int StartUdp(int port)
        {
            _udp = new UdpClient();
            _udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            OnStop(_udp.Close);
            UdpPort = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var datagram = _udp.Receive(ref from).ToList();
                        if (datagram.Count >= 10 && datagram[1] == 0)
                        {
                            ReceivePart(from, datagram);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return UdpPort;
        }

        private void ReceivePart(IPEndPoint from, List<byte> datagram)
        {
            if (datagram[0] == 0xFF)
            {
                SendParts(from, 0xFF, DiscoveryReply());
            }
            else if (datagram[0] == 0x01)
            {
                DatagramLink link;
                lock (_datagramLinks)
                {
                    if (!_datagramLinks.TryGetValue(from, out link))
                    {
                        link = _datagramLinks[from] = new DatagramLink(this, from);
                        AddLink(link);
                    }
                }
                link.Join(GetVariable.GetUint32(datagram, 2), GetVariable.GetUint16(datagram, 6), datagram[8], datagram[9], datagram.Skip(10).ToList());
            }
        }

        /// <summary>Type 0x01, FW state, name, GUID, then a UDP option (this port) and a TCP option (--tcp port).</summary>
        private List<byte> DiscoveryReply()
        {
            var reply = new List<byte> { 1 };
            PutVariable.PutUint16(ref reply, (ushort)(AppState ? 1 : 0));
            PutVariable.PutString(ref reply, ProductName, 64);
            reply.AddRange(DiscoveryGuid);
            var options = new List<List<byte>>();
            var udp = new List<byte> { 0 };
            PutVariable.PutUint16(ref udp, (ushort)UdpPort);
            PutVariable.PutUint16(ref udp, MaxPartSize);
            PutVariable.PutUint32(ref udp, KeepAliveTimeout);
            udp.Add(0);
            options.Add(udp);
            if (TcpPort != 0)
            {
                var tcp = new List<byte> { 1 };
                PutVariable.PutUint16(ref tcp, (ushort)TcpPort);
                PutVariable.PutUint32(ref tcp, KeepAliveTimeout);
                tcp.Add(0);
                options.Add(tcp);
            }
            reply.Add((byte)options.Count);
            options.ForEach(o => PutVariable.PutUint16(ref reply, (ushort)o.Count));
            options.ForEach(reply.AddRange);
            return reply;
        }

        /// <summary>Sends one message as parts of at most MaxPartSize bytes, all with one DataID.</summary>
        private void SendParts(IPEndPoint to, byte type, IList<byte> message)
        {
            int partSize = Math.Min(message.Count, MaxPartSize);
            int total = Math.Max(1, (message.Count + MaxPartSize - 1) / MaxPartSize);
            uint id = (uint)Interlocked.Increment(ref _dataId);
            lock (_datagramLinks)
            {
                for (int i = 0; i < total; i++)
                {
                    var part = new List<byte> { type, 0 };
                    PutVariable.PutUint32(ref part, id);
                    PutVariable.PutUint16(ref part, (ushort)partSize);
                    part.Add((byte)i);
                    part.Add((byte)total);
                    part.AddRange(message.Skip(i * MaxPartSize).Take(MaxPartSize));
                    try
                    {
                        _udp.Send(part.ToArray(), part.Count, to);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>One host endpoint that sent data: joins its parts into packets and answers it in parts.</summary>
        private class DatagramLink : Link
        {
            private readonly StandInDevice _device;
            private readonly IPEndPoint _host;
            private readonly PacketReceiver _receiver = new PacketReceiver();
            private uint _messageId;
            private List<byte>[] _parts = new List<byte>[0];

            public DatagramLink(StandInDevice device, IPEndPoint host)
            {
                _device = device;
                _host = host;
                _receiver.OnPacketReceived += p => device.Handle(this, p);
            }

            public override bool Coded => false;

            /// <summary>Keeps a part of the message in progress (a new DataID starts another) and hands on a complete one.</summary>
            public void Join(uint dataId, ushort partSize, byte index, byte total, List<byte> data)
            {
                if (dataId != _messageId || _parts.Length != total)
                {
                    _messageId = dataId;
                    _parts = new List<byte>[total];
                }
                if (index >= total || data.Count > partSize || (index + 1 < total && data.Count != partSize))
                {
                    return;
                }
                _parts[index] = data;
                if (_parts.All(p => p != null))
                {
                    var packet = _parts.SelectMany(p => p).ToArray();
                    _parts = new List<byte>[0];
                    _receiver.ReceivingProcess(packet);
                }
            }

            public override void Send(byte[] packet)
            {
                _device.SendParts(_host, 0x01, packet);
            }

            public override void Close()
            {
                lock (_device._datagramLinks)
                {
                    _device._datagramLinks.Remove(_host);
                }
            }
        }
    }
}
