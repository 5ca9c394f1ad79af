using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    //   0 = message only
    //   1 = warning info - device can work still
    //   2 = error info - device has to be reset
    public enum NotifyLevelType : byte
    {
        MessageOnly = 0,
        WarningInfo = 1,
        ErrorInfo = 2
    }
}
