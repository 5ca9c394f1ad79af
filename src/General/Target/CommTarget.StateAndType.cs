/*
 * Byte-backed enums for a target's running state and its type; unknown is 3 in one and 0 in the
 * other.
 */
using CommunicationLibrary.Communication.MultiDeviceControl;

namespace CommunicationLibrary.Communication.General.Target
{
    public enum TargetState_t : byte
    {
        disconnected = 0,
        bootloader = 1,
        app = 2,
        unknown = 3,
    }

    public enum TargetType_t : byte
    {
        unknown = 0,
        main = 1,
        LIN = 2,
    }
}
