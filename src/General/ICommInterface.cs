/*
 * Contract for a communication interface: list devices, open one, enumerate its targets, send
 * packets and receive them through events.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Packet;

namespace CommunicationLibrary.Communication.General
{
    public interface ICommInterface
    {
        List<DeviceBase> GetDevices();

        ErrorCode Open(DeviceBase device);

        void Close();

        List<CommTarget> GetTargets();

        DeviceBase GetConnectedDevice();

        bool IsOpen();
        ErrorCode SendPacket(CommTarget target, API_packet packet);

        event DlgOnDataPacketReceived OnDataPacketReceived;
        event DlgOnClose OnClose;
        event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;
        /// <summary>
        /// Returns a ushort packet ID from the interface.
        /// </summary>
        ushort GetPacketID();
    }
}
