/*
 * Sends an empty request and decodes the start of the reply as one unsigned 32-bit TimeInSeconds
 * through GetVariable.GetUint32. A reply too short for that read records ErrParsingError and
 * leaves TimeInSeconds unchanged.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class RTC_Read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            return data;
        }
    }
    public class RTC_Read_Receive : ReceiveDataInterface
    {
        public uint TimeInSeconds;
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                // Read from offset 0 because the reply carries no echoed index; any bytes after
                // the value are ignored.
                TimeInSeconds = GetVariable.GetUint32(data, 0);
                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
                return;
            }
        }
    }
}
