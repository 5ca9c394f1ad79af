// Stand-in for the device's USB side, reached through the MonoLibUsb replacement's bus: each bulk transfer
// arrives as one message [endpoint u8][length u16 LE][data if OUT] and is answered [length u16 LE][data if IN].
// An OUT [0x81] asks for data: the next IN gets up to 64 queued stream bytes (none is fine); an OUT
// [0x01, bytes] carries up to 63 stream bytes. The stream holds the same escaped frames as TCP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;

namespace DeviceStandIn
{
    /// <summary>One bus connection: transfers are answered at once, packets are handled on a thread of their own.</summary>
    public class UsbLink : Link
    {
        private readonly TcpClient _client;
        private readonly List<byte> _toHost = new List<byte>();

        public UsbLink(StandInDevice device, TcpClient client)
        {
            _client = client;
            var fromHost = new BlockingCollection<byte[]>();
            var receiver = new PacketReceiver();
            receiver.OnPacketReceived += p => device.Handle(this, p);
            new Thread(() =>
            {
                foreach (var b in fromHost.GetConsumingEnumerable().SelectMany(chunk => chunk))
                {
                    receiver.ReceivingProcessDecodingInputStream(b);
                }
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                var reader = new BinaryReader(client.GetStream());
                var writer = new BinaryWriter(client.GetStream());
                bool asked = false;
                try
                {
                    while (true)
                    {
                        byte endpoint = reader.ReadByte();
                        int length = reader.ReadUInt16();
                        if ((endpoint & 0x80) == 0)
                        {
                            var data = reader.ReadBytes(length);
                            asked |= length == 1 && data[0] == 0x81;
                            if (length > 1 && data[0] == 0x01)
                            {
                                fromHost.Add(data.Skip(1).ToArray());
                            }
                            writer.Write((ushort)length);
                        }
                        else if (asked)
                        {
                            // An IN with no read request before it stays unanswered, as the device has nothing armed.
                            asked = false;
                            byte[] bytes;
                            lock (_toHost)
                            {
                                bytes = _toHost.Take(Math.Min(length, 64)).ToArray();
                                _toHost.RemoveRange(0, bytes.Length);
                            }
                            writer.Write((ushort)bytes.Length);
                            writer.Write(bytes);
                        }
                        writer.Flush();
                    }
                }
                catch (Exception)
                {
                }
                fromHost.CompleteAdding();
                device.RemoveLink(this);
            }) { IsBackground = true }.Start();
        }

        public override void Send(byte[] packet)
        {
            lock (_toHost)
            {
                _toHost.AddRange(packet);
            }
        }

        public override void Close()
        {
            _client.Close();
        }
    }

    public partial class StandInDevice
    {
        /// <summary>Takes bus connections on 127.0.0.1:port (0 picks a free port); returns the port.</summary>
        public int StartUsb(int port)
        {
            UsbPort = Listen(port, client =>
            {
                client.NoDelay = true;
                AddLink(new UsbLink(this, client));
            });
            return UsbPort;
        }

        public int UsbPort;
    }
}
