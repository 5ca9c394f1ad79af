/*
 * Byte codes for button events: Released 0 and Pressed 1.
 */
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    public enum ButtonEventType : byte
    {
        Released = 0,
        Pressed = 1
    }
}
