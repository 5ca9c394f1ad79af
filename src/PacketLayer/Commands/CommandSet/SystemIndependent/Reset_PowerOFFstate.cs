/*
 * Byte codes for a reset target: bootloader 0, application 1, power_off 255.
 */
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    public enum Reset_PowerOFFstate : byte
    {
        bootloader = 0,
        application = 1,
        power_off = 255,
    }
}
