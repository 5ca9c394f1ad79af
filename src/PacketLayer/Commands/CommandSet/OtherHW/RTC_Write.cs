/*
 * Serializes TimeInSeconds as the whole request payload with PutVariable.PutUint32 and treats the
 * reply as success without reading it.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class RTC_Write_Send : SendDataInterface
    {
        public uint TimeInSeconds;
        public List<byte> CodePacket()
        {
            // Starts empty, so the payload holds nothing but the encoded time value.
            List<byte> data = new List<byte>();

            PutVariable.PutUint32(ref data, this.TimeInSeconds);
            return data;
        }
    }
    public class RTC_Write_Receive : ReceiveDataInterface
    {

        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            // Any reply, including an empty one, yields ERR_OK.
            Error = ErrorCode.ERR_OK;
        }
    }
}
