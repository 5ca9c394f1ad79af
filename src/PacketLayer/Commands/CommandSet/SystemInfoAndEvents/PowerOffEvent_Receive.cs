using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Power-off event payload: one byte giving the reason.
    /// </summary>
    public class PowerOffEvent_Receive : APIcommandPacket.ReceiveDataInterface
    {
        /// <summary>
        /// Power off reason
        /// </summary>
        public PowerOffReasonType PowerOffReason;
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
            try
            {
                // Only the first byte is read. An empty payload leaves the previous reason in
                // place and sets ErrParsingError.
                PowerOffReason = (PowerOffReasonType)data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch (Exception e)
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
