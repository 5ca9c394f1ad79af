/*
 * Protocol 1 packet with an 8-bit Command. PacketByteStreamCreator writes it with a 5-byte header,
 * and PacketReceiver builds it when the first byte is 0x01.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Packet
{
    public class Packet_v1
    {
        public byte Command;
        public ushort DataIdentificator;
        public byte ErrorCode;
        public List<byte> Data;
        public readonly byte ProtocolType = 0x01;

        public Packet_v1()
        {
            Data = new List<byte>();
        }

        internal Packet_v1(List<byte> data)
        {
            Data = data;
        }
    }
}
