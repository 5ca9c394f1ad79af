/*
 * Byte protocol versions numbered 1 to 3.
 */
namespace CommunicationLibrary.Communication.PacketLayer
{
    public enum ProtocolType : byte
    {
        protocol_v1 = 0x01,
        protocol_v2 = 0x02,
        protocol_v3 = 0x03,

    }
}
