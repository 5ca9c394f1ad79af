using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Non-blocking variants of the system info commands. Each method returns at once, and the
    /// reply arrives through the OnReceived delegate.
    /// </summary>
    public class SystemInfoAndEvents_Async : Async_API_Base
    {
        /// <summary>
        /// Send AppConnect command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="param">command parameters</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void AppConnect(CommTarget commTarget, AppConnect_Send param, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<AppConnect_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<AppConnect_Send, AppConnect_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnect);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, param, timeout, OnReceived);
            // The returned receiver is kept in the pool, which holds it while the reply is
            // pending. The OnReceived handler is invoked from that receiver, not from this method.
            AddAsyncPacketToPool(receiver);
        }

        /// <summary>
        /// Send AppConnectionStatus command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void AppConnectionStatus(CommTarget commTarget, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<AppConnectionStatus_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<AppConnectionStatus_Send, AppConnectionStatus_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnectionStatus);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, new AppConnectionStatus_Send(), timeout, OnReceived);
            // The request object is created here because this command has no parameters for the
            // caller to set.
            AddAsyncPacketToPool(receiver);
        }

        /// <summary>
        /// Send DestroyAppConnection command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <param name="OnReceived">event for connecting received data handler</param>
        public void DestroyAppConnection(CommTarget commTarget, int timeout, APIcommandPacket.Async.CommandGeneric_AsyncReceive<DestroyAppConnection_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // create packet
            var packet = new APIcommandPacket.Async.CommandGeneric_AsyncSend<DestroyAppConnection_Send, DestroyAppConnection_Receive>((uint)CommandCodes.SystemInfoAndEvents.DestroyAppConnection);
            // add packet sender to static list of async requests
            var receiver = packet.SendAsync(commTarget, new DestroyAppConnection_Send(), timeout, OnReceived);
            // The receiver is pooled the same way as in the other commands, so this method returns
            // before the reply arrives.
            AddAsyncPacketToPool(receiver);
        }
    }
}
