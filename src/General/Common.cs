/*
 * Declares the callback types used when a connection opens, closes, receives a packet or is denied
 * access, together with the shared ErrorCode enum.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.MultiDeviceControl;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;
using CommunicationLibrary.Communication.PacketLayer.Packet;

namespace CommunicationLibrary.Communication.General
{
    public delegate void DlgOnClose(object sender);

    public delegate void DlgOnDataPacketReceived(CommTarget target, API_packet packet);

    public delegate void DlgOnOpen(object sender);

    /// <summary>
    /// Unlike the other callbacks, this one returns an ErrorCode, so the handler's outcome is
    /// passed back to the code that raised it.
    /// </summary>
    public delegate ErrorCode DlgOnOpeningAccessDenied(CommTarget target);

    /// <summary>
    /// Negative values and the values 0x00 to 0x08 form two separate ranges. ERR_OK is zero, so
    /// success is tested by comparing against it, as the lock code does.
    /// </summary>
    public enum ErrorCode
    {
        ErrTimeOut = -1,
        ErrInvalidParameter = -2,
        ErrParsingError = -3,
        ErrInternalFailed = -4,
        ErrNullReference = -5,
        ErrClosed = -6,
        ErrOpened = -7,
        ErrSize = -8,
        ErrDataNotValid = -9,
        ErrAbort = -10,
        ErrNotSupported = -11,
        ErrNotAvailable = -12,
        ErrInUse = -13,

        ERR_OK = 0x00,
        ERR_CMD_NOT_EXIST = 0x01,
        ERR_CMD_EXECUTION_FAILED = 0x02,   
        ERR_CMD_IN_EXECUTION = 0x03, 
        ERR_CMD_INVALID_PARAMETER = 0x04,
        ERR_CMD_LOCKED = 0x05,
        ERR_CMD_TARGET_NOT_EXIST = 0x06,
        ERR_CMD_TARGET_CHANGED = 0x07,
        ERR_CMD_ACCESS_DENIED = 0x08,
    }
}
