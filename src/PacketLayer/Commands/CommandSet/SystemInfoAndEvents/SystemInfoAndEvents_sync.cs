using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Blocking variants of the system info commands. Each call waits up to the given timeout and
    /// returns the decoded reply object.
    /// </summary>
    public class SystemInfoAndEvents_Sync
    {
        /// <summary>
        /// Send AppConnect command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="param">command parameters</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public AppConnect_Receive AppConnect(CommTarget commTarget, AppConnect_Send param, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<AppConnect_Send, AppConnect_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnect);
            // The call blocks until the reply arrives or the timeout expires. The outcome is
            // reported through the Error property of the returned object.
            return packet.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Send AppConnectionStatus command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public AppConnectionStatus_Receive AppConnectionStatus(CommTarget commTarget, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnectionStatus);
            return packet.SendSync(commTarget, new AppConnectionStatus_Send(), timeout);
        }

        /// <summary>
        /// Send DestroyAppConnection command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public DestroyAppConnection_Receive DestroyAppConnection(CommTarget commTarget, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<DestroyAppConnection_Send, DestroyAppConnection_Receive>((uint)CommandCodes.SystemInfoAndEvents.DestroyAppConnection);
            return packet.SendSync(commTarget, new DestroyAppConnection_Send(), timeout);
        }
    }
}
