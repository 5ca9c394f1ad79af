using CommunicationLibrary.Communication.General;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    public class Reset_PowerOFF_Receive : APIcommandPacket.ReceiveDataInterface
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
            // The reply payload is never inspected, so any data is reported as success.
            Error = ErrorCode.ERR_OK;
        }
    }
}
