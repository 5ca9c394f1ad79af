/*
 * uint notify codes with NoDefined at zero.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    public enum NotifyCodeType : uint
    {
        NoDefined = 0,
        AppConnectionDestroyed = 0x01
    }
}
