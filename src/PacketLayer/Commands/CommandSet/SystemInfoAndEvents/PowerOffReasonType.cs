/*
 * Byte codes for why power was turned off.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    public enum PowerOffReasonType : byte
    {
        Command = 0,
        LowVoltage = 1,
    }
}
