/*
 * Request and reply types for the hardware UID read. The request has an empty payload. The reply
 * reads a string at offset 0 with length argument 32 through GetVariable.GetString and sets Error
 * to ERR_OK; if that throws, Error becomes ErrParsingError and UID keeps its previous value.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID
{
    public class HW_UID_read_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }

        public string UID = "";

        public void DecodePacket(List<byte> data)
        {
            try
            {
                UID = GetVariable.GetString(data, 0, 32);

                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }

    public class HW_UID_read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> list = new List<byte>();

            return list;
        }
    }
}
