/*
 * Declares a void callback type that takes a single RawMemoryAPIextension_data message, in the
 * raw-memory bootloader extension's namespace.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.MultiDeviceControl;
using CommunicationLibrary.Communication.PacketLayer;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory;
using CommunicationLibrary.Communication.Utils.CRC;

namespace CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader
{
    public delegate void DlgUpdatingStatusChanged(RawMemoryAPIextension_data message);
}
