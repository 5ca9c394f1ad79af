using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Button event payload: byte 0 is the index and byte 1 is the event type. Bytes past these two
    /// are ignored.
    /// </summary>
    public class ButtonEvent_Receive : APIcommandPacket.ReceiveDataInterface
    {
        /// <summary>
        /// Button index, reserved for future implementation. Set to 0 for now.
        /// </summary>
        public byte Index = 0;
        /// <summary>
        /// Event type
        /// </summary>
        public ButtonEventType EventType = ButtonEventType.Released;
        /// <summary>
        /// API error code of packet
        /// </summary>
        public ErrorCode Error {get;set;}

        /// <summary>
        /// Decode received packet (fills class variables)
        /// </summary>
        /// <param name="data">packet's data</param>
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // Index is assigned before EventType is read. A one-byte payload therefore updates
                // Index, then throws at data[1] and leaves EventType at its previous value.
                Index = data[0];
                EventType = (ButtonEventType)data[1];
                Error = ErrorCode.ERR_OK;
            }
            catch (Exception e)
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
