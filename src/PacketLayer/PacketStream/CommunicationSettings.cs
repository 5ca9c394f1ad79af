/*
 * Framing constants: the CRC-32 polynomial, the frame border byte 192 (0xC0), and the escape pairs
 * DataCoder substitutes. These are 0xDB 0xDC for the border byte and 0xDB 0xDD for 0xDB itself, as
 * in SLIP framing.
 */
namespace CommunicationLibrary.Communication.PacketLayer.PacketStream
{
    public class CommunicationSettings
    {
        //CRC-32
        public const uint Crc32GeneratingPolynomial = 0x04C11DB7;

        //Max packet size
        public const int MaxPacketSize = 1024 * 8;

        // Packet border mark
        public const byte PacketBorderMark = 192;
        public struct CodingRule1
        {
            public const byte Byte1 = 0xDB;
            public const byte Byte2 = 0xDC;
        }

        public struct CodingRule2
        {
            public const byte Byte1 = 0xDB;
            public const byte Byte2 = 0xDD;
        }
    }
}
