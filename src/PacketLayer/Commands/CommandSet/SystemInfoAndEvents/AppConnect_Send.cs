using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Request for AppConnect. It sends the state field as a single byte.
    /// </summary>
    public class AppConnect_Send : APIcommandPacket.SendDataInterface
    {
        public AppConnectState state;
        /// <summary>
        /// Creates packet to send (get data from class variables)
        /// </summary>
        /// <returns></returns>
        public List<byte> CodePacket()
        {
            // The payload is exactly one byte, so the cast keeps only the low 8 bits of the enum
            // value.
            return new List<byte>() { (byte)state };
        }
       
    }
}
