/*
 * Packet fields with a 32-bit Command. The internal constructor keeps a reference to the caller's
 * list instead of creating a new one.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Packet
{
    public class API_packet
    {
        public uint Command;
        public ushort DataIdentificator;
        public byte ErrorCode;
        public List<byte> Data;

        public API_packet()
        {
            Data = new List<byte>();
        }

        internal API_packet(List<byte> data)
        {
            Data = data;
        }
    }
}
