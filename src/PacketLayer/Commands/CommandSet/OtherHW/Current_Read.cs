using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    /// <summary>
    /// Current request; CodePacket always returns an empty payload.
    /// </summary>
    public class Current_Read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            return data;
        }
    }
    public class Current_Read_Receive : ReceiveDataInterface
    {

        public ErrorCode Error { get; set; }

        /// <summary>
        /// The payload is not read, so every reply yields ERR_OK and no value is stored.
        /// </summary>
        public void DecodePacket(List<byte> data)
        {
            try
            {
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
