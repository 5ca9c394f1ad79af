/*
 * Byte-backed filter value with none at zero and one named filter at 0x01.
 */
using CommunicationLibrary.Communication.MultiDeviceControl;
using CommunicationLibrary.Communication.Utils.OsUtil;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public enum DeviceFilter : byte
    {
        none = 0x00,
        growLight = 0x01,
    }
}
