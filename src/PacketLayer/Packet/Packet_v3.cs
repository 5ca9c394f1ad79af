/*
 * Protocol 3 packet that adds a Target byte and, like Packet_v2, hides ProtocolType, here with
 * 0x03. The static type decides which value is read.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Packet
{
    public class Packet_v3 : Packet_v2
    {
        public byte Target;

        public new readonly byte ProtocolType = 0x03;

        public Packet_v3()
        {
            Data = new List<byte>();
        }

        internal Packet_v3(List<byte> data)
        {
            Data = data;
        }
    }
}
