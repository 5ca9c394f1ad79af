/*
 * Protocol 2 packet whose Command and ProtocolType hide the base fields rather than override them.
 * Code that sees it as Packet_v1 reads the base byte Command and a ProtocolType of 0x01.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Packet
{
    public class Packet_v2 : Packet_v1
    {
        public new uint Command = 0x00;

        public new readonly byte ProtocolType = 0x02;

        public Packet_v2()
        {
            Data = new List<byte>();
        }

        internal Packet_v2(List<byte> data)
        {
            Data = data;
        }
    }
}
