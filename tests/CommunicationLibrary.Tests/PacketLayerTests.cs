/*
 * Encodes packets of each header version into framed byte streams and decodes them again through a
 * PacketReceiver fed one byte at a time. The payload holds 0xC0 and 0xDB, so the escaping is
 * exercised, and AssertEscaped checks the framing rules on every frame produced. One test pins a
 * whole frame byte for byte and shows that a flipped bit yields no packet. Another checks the
 * CRC-32 routine against a fixed value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.Utils.CRC;
using Xunit;

namespace CommunicationLibrary.Tests
{
    public class PacketLayerTests
    {
        /// <summary>
        /// Holds both special bytes, 0xC0 and 0xDB, so every frame built from it needs escaping.
        /// </summary>
        private static readonly List<byte> Data = new List<byte> { 0x10, 0xC0, 0x20, 0xDB, 0x30 };

        /// <summary>
        /// Returns the last packet raised once the whole stream is fed, or null when none was
        /// accepted.
        /// </summary>
        private static object Receive(byte[] stream)
        {
            object received = null;
            var receiver = new PacketReceiver();
            receiver.OnPacketReceived += p => received = p;
            foreach (var b in stream)
            {
                receiver.ReceivingProcessDecodingInputStream(b);
            }
            return received;
        }

        private static void AssertEscaped(byte[] stream)
        {
            Assert.Equal(0xC0, stream[0]);
            Assert.Equal(0xC0, stream[stream.Length - 1]);
            // Only the bytes between the two delimiters are checked; an unescaped 0xC0 there would
            // split the frame.
            var inner = stream.Skip(1).Take(stream.Length - 2).ToList();
            Assert.DoesNotContain((byte)0xC0, inner);
            for (int i = 0; i < inner.Count; i++)
            {
                // Each 0xDB must be followed by 0xDC or 0xDD; the pair is skipped so its second
                // byte is not examined again.
                if (inner[i] == 0xDB)
                {
                    Assert.Contains(inner[i + 1], new byte[] { 0xDC, 0xDD });
                    i++;
                }
            }
        }

        [Fact]
        public void EachPacketVersionRoundTripsThroughTheEscapedStream()
        {
            var creator = new PacketByteStreamCreator();

            var v1 = creator.CreateCodedPacket(new Packet_v1 { Command = 0x81, DataIdentificator = 0x1234, ErrorCode = 2, Data = new List<byte>(Data) });
            AssertEscaped(v1);
            var r1 = Assert.IsType<Packet_v1>(Receive(v1));
            Assert.Equal(new object[] { (byte)0x81, (ushort)0x1234, (byte)2 }, new object[] { r1.Command, r1.DataIdentificator, r1.ErrorCode });
            Assert.Equal(Data, r1.Data);

            var v2 = creator.CreateCodedPacket(new Packet_v2 { Command = 0x12345678, DataIdentificator = 7, ErrorCode = 0, Data = new List<byte>(Data) });
            AssertEscaped(v2);
            var r2 = Assert.IsType<Packet_v2>(Receive(v2));
            Assert.Equal(0x12345678u, r2.Command);
            Assert.Equal(7, r2.DataIdentificator);
            Assert.Equal(Data, r2.Data);

            // The identificator 0xC0DB puts both special bytes into the header as well, not only
            // into the payload.
            var v3 = creator.CreateCodedPacket(new Packet_v3 { Target = 5, Command = 0x2A1, DataIdentificator = 0xC0DB, ErrorCode = 8, Data = new List<byte>(Data) });
            AssertEscaped(v3);
            var r3 = Assert.IsType<Packet_v3>(Receive(v3));
            Assert.Equal(new object[] { (byte)5, 0x2A1u, (ushort)0xC0DB, (byte)8 }, new object[] { r3.Target, r3.Command, r3.DataIdentificator, r3.ErrorCode });
            Assert.Equal(Data, r3.Data);
        }

        [Fact]
        public void WireExampleAndCorruptedFrame()
        {
            var frame = new PacketByteStreamCreator().CreateCodedPacket(new Packet_v1 { Command = 0x81 });
            Assert.Equal(new byte[] { 0xC0, 0x01, 0x81, 0x00, 0x00, 0x00, 0x33, 0x86, 0xDB, 0xDC, 0x27, 0xC0 }, frame);

            // Flipping one bit inside the frame makes the receiver drop it, so no packet event
            // fires.
            frame[2] ^= 0x01;
            Assert.Null(Receive(frame));
        }

        [Fact]
        public void Crc32CheckValue()
        {
            var crc = new CRC_32(CommunicationSettings.Crc32GeneratingPolynomial);
            // The nine ASCII digits are checked against a fixed expected value for the configured
            // polynomial.
            Assert.Equal(0x89A1897Fu, crc.GetCrc_FromByteList(Encoding.ASCII.GetBytes("123456789").ToList()));
        }
    }
}
