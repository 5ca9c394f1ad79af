using CommunicationLibrary.Communication.General;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Reply to AppConnect. It carries no fields beyond the error code.
    /// </summary>
    public class AppConnect_Receive : APIcommandPacket.ReceiveDataInterface
    {
        
        /// <summary>
        /// API error code of packet
        /// </summary>
        public ErrorCode Error { get; set; }

        /// <summary>
        /// Decode received packet (fills class variables)
        /// </summary>
        /// <param name="data">packet's data</param>
        public void DecodePacket(List<byte> data)
        {
            // The reply payload is never inspected, so this reports success for any data,
            // including an empty list.
            Error = ErrorCode.ERR_OK;
        }
    }
}
