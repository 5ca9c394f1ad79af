using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Notification event payload: a 4-byte notify code followed by a message string that fills the
    /// rest of the packet.
    /// </summary>
    public class NotifyEvent_Receive : APIcommandPacket.ReceiveDataInterface
    {
        /// <summary>
        /// Notify code
        /// </summary>
        public NotifyCodeType NotifyCode;
        /// <summary>
        /// Notify message, describing the notification
        /// </summary>
        public string Message = "";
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
                // The notify code comes from the first 4 bytes. Payloads shorter than 4 bytes are
                // expected to end in the catch below.
                NotifyCode = (NotifyCodeType)Utils.Variables.GetVariable.GetUint32(data, 0);
                // The message is everything after the 4-byte code. For example, a 10-byte payload
                // gives a 6-byte message. The length is clamped at zero so a short packet cannot
                // request a negative length.
                int len = data.Count - 4;
                if (len < 0)
                    len = 0;
                Message = Utils.Variables.GetVariable.GetString(data, 4, len);
                Error = ErrorCode.ERR_OK;
            }
            catch (Exception e)
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
