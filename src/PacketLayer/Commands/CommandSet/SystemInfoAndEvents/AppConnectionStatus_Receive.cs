using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Reply to the AppConnectionStatus command. Only the first payload byte is read; any bytes
    /// after it are ignored.
    /// </summary>
    public class AppConnectionStatus_Receive : APIcommandPacket.ReceiveDataInterface
    {
        /// <summary>
        /// Status of the application
        /// </summary>
        public AppConnectionStatus Status = AppConnectionStatus.Unknown;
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
                // An empty payload makes data[0] throw, so Status keeps its previous value and
                // Error becomes ErrParsingError. Any byte value is cast without a range check, so
                // an undefined enum value can come through with ERR_OK.
                Status = (AppConnectionStatus)data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch (Exception e)
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
