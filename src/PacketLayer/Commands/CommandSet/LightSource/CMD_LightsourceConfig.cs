using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    /// <summary>
    /// Reload is sent with ID 0.
    /// </summary>
    public enum ID_reload : uint
    {
        ReloadLightFlashConfigToRAM = 0, // WARNING !
    }

    // if changing mode :
    // 1. stop running light source mode!
    // 2. change mode
    // 3. reload config
    // 3. start with new settings!!    // WARNING !

    public enum LightMode : byte
    {
        manual = 0,
        automatical = 1,
    }
}
