using CommunicationLibrary.Communication.General;

// issues resetting in bootloader mode
// 1. system has to be turned off for programming, or ...
// 2. target has to execute memory data about all memory allocated as VPP ... (old, but new platform ???)

// issues resetting in app mode
// - protocol change 
//   (SW tool protocol envelope has to change) need to use same envelope as bootloader
// - debug mode active cannot be detected by update tool ?
// - disconnection app mode, leads to destroying communication, and system goes in to bootloader mode

// Note : refresh function (timers) has to be in APP mode, or update tool has to reset refresh time before every command sending

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    /// <summary>
    /// Code 1 does not reset at once; the unlock only takes effect after the next warm reset.
    /// </summary>
    public enum ResetCodeType : byte
    {
        ResetToBootloaderMode = 0, // RestartDevice
        UnlockSystemWithWarmReset = 1 // unlocked after next warm reset 
    }
}
