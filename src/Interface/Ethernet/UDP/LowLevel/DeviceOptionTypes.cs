/*
 * Byte-backed choice between the UDP_DPSTP and TCP_stream options.
 */
namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public enum DeviceOptionTypes : byte
    {
        UDP_DPSTP = 0x00,
        TCP_stream = 0x01,

    }
}
