/*
 * Descriptor format versions, with Unknown at zero.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    public enum DeviceDescriptorVersion_t
    {
        Unknown = 0,
        Descriptor_v1 = 1,
        Descriptor_v2 = 2,
    }
}
