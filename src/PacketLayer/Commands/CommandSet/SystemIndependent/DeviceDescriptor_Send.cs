using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    /// <summary>
    /// Request for ReadDeviceDescriptor, which carries no payload.
    /// </summary>
    public class DeviceDescriptor_Send : APIcommandPacket.SendDataInterface
    {
        /// <summary>
        /// Creates packet to send (get data from class variables)
        /// </summary>
        /// <returns></returns>
        public List<byte> CodePacket()
        {
            // no data for this command
            return new List<byte>();
        }
    }
}
