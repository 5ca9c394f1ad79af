using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    /// <summary>
    /// Blocking system-independent commands. Each call returns the decoded reply, and failures show
    /// up through its Error property.
    /// </summary>
    public class SystemIndependent_Sync
    {
        /// <summary>
        /// Send ReadDeviceDescriptor command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public DeviceDescriptor_Receive ReadDeviceDescriptor(CommTarget commTarget, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<DeviceDescriptor_Send, DeviceDescriptor_Receive>((uint)CommandCodes.SystemIndependent.ReadDeviceDescriptor);
            // The call blocks until the reply arrives or the timeout expires.
            return packet.SendSync(commTarget, new DeviceDescriptor_Send(), timeout);
        }
        /// <summary>
        /// Send Reset_PowerOFF command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="param">command parameters</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public Reset_PowerOFF_Receive Reset_PowerOFF(CommTarget commTarget, Reset_PowerOFF_Send param, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<Reset_PowerOFF_Send, Reset_PowerOFF_Receive>((uint)CommandCodes.SystemIndependent.ResetPowerOFF);
            // The call blocks until the reply arrives or the timeout expires. The caller's param
            // object supplies the requested state.
            return packet.SendSync(commTarget, param, timeout);
        }
        /// <summary>
        /// Send CMDsetUnlock command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="param">command parameters</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public CMDsetUnlock_Receive CMDsetUnlock(CommTarget commTarget, CMDsetUnlock_Send param, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<CMDsetUnlock_Send, CMDsetUnlock_Receive>((uint)CommandCodes.SystemIndependent.CommandSetUnlock);
            // The caller's param object supplies the unlock strings that are coded into the
            // packet.
            return packet.SendSync(commTarget, param, timeout);
        }
        /// <summary>
        /// Send CMDsetLock command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public CMDsetLock_Receive CMDsetLock(CommTarget commTarget, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<CMDsetLock_Send, CMDsetLock_Receive>((uint)CommandCodes.SystemIndependent.CommandSetLock);
            // The request object is created here because this command has no parameters for the
            // caller to set.
            return packet.SendSync(commTarget, new CMDsetLock_Send(), timeout);
        }
        /// <summary>
        /// Send HW_GUID_read command
        /// </summary>
        /// <param name="commTarget">comm. target</param>
        /// <param name="timeout">request timeout</param>
        /// <returns>data received from request</returns>
        public HW_GUID_read_Receive HW_GUID_read(CommTarget commTarget, int timeout)
        {
            // create and send packet
            var packet = new APIcommandPacket.Sync.CommandGeneric_Sync<HW_GUID_read_Send, HW_GUID_read_Receive>((uint)CommandCodes.SystemIndependent.HW_GUID_read);
            // The request object is created here because this command has no parameters for the
            // caller to set.
            return packet.SendSync(commTarget, new HW_GUID_read_Send(), timeout);
        }
    }
}
