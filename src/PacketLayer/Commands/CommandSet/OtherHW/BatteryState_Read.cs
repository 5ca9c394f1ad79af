using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    /// <summary>
    /// Battery state request with an empty payload.
    /// </summary>
    public class BatteryState_Read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            return data;
        }
    }
    public class BatteryState_Read_Receive : ReceiveDataInterface
    {

        public ErrorCode Error { get; set; }

        /// <summary>
        /// The payload is not read, so an empty reply still yields ERR_OK and no battery field is
        /// filled.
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
