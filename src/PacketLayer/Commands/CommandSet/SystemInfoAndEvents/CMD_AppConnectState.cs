/*
 * Byte command to connect or disconnect, and a separate status that adds Unknown.
 */
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    public enum AppConnectState : byte
    {
        Disconnect = 0,
        Connect = 1
    }

    public enum AppConnectionStatus
    {
        NotConnectedToApp = 0,
        ConnectedToApp = 1,
        Unknown = 2

    }
}
