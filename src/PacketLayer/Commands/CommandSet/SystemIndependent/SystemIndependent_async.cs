using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    /// <summary>
    /// Non-blocking system-independent commands. Each method pools the returned receiver, and the
    /// reply is delivered through OnReceived.
    /// </summary>
    public class SystemIndependent_Async : Async_API_Base
    {
        /// <summary>
        /// Send ReadDeviceDescriptor command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void ReadDeviceDescriptor(CommTarget commTarget, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<DeviceDescriptor_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<DeviceDescriptor_Send, DeviceDescriptor_Receive>((uint)CommandCodes.SystemIndependent.ReadDeviceDescriptor);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, new DeviceDescriptor_Send(), timeout, OnReceived);
            AddAsyncPacketToPool(receiver);
        }

        /// <summary>
        /// Send Reset_PowerOFF command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="param">command parameters</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void Reset_PowerOFF(CommTarget commTarget, Reset_PowerOFF_Send param, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<Reset_PowerOFF_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<Reset_PowerOFF_Send, Reset_PowerOFF_Receive>((uint)CommandCodes.SystemIndependent.ResetPowerOFF);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, param, timeout, OnReceived);
            // The receiver is pooled the same way as in the other commands, so this method returns
            // before the reply arrives.
            AddAsyncPacketToPool(receiver);
        }

        /// <summary>
        /// Send CMDsetUnlock command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="param">command parameters</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void CMDsetUnlock(CommTarget commTarget, CMDsetUnlock_Send param, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<CMDsetUnlock_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<CMDsetUnlock_Send, CMDsetUnlock_Receive>((uint)CommandCodes.SystemIndependent.CommandSetUnlock);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, param, timeout, OnReceived);
            // The receiver is pooled the same way as in the other commands. The caller's param
            // object is passed through to SendAsync.
            AddAsyncPacketToPool(receiver);
        }

        /// <summary>
        /// Send CMDsetLock command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void SMDsetLock(CommTarget commTarget, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<CMDsetLock_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<CMDsetLock_Send, CMDsetLock_Receive>((uint)CommandCodes.SystemIndependent.CommandSetLock);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, new CMDsetLock_Send(), timeout, OnReceived);
            // This method sends the Generic_CMDsetLock command, the same command as CMDsetLock in
            // the sync class.
            AddAsyncPacketToPool(receiver);
        }

        /// <summary>
        /// Send HW_GUID_read command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void HW_GUID_read(CommTarget commTarget, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<HW_GUID_read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<HW_GUID_read_Send, HW_GUID_read_Receive>((uint)CommandCodes.SystemIndependent.HW_GUID_read);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, new HW_GUID_read_Send(), timeout, OnReceived);
            // The request object is created here because this command has no parameters for the
            // caller to set.
            AddAsyncPacketToPool(receiver);
        }
    }
}
