/*
 * Payload types for reading and writing the UID kept in flash. The read request is empty, and its
 * reply is parsed the same way as the hardware UID reply. The write request carries the UID
 * string, and its reply carries no fields.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID
{
    public class UID_flash_write_Send : SendDataInterface
    {
        public string UID = "";

        public List<byte> CodePacket()
        {
            List<byte> list = new List<byte>();
            PutVariable.PutString(ref list, UID, 33);

            // Drops the last byte PutString appended, so the payload is one byte shorter than
            // PutString's output for a length argument of 33.
            list.RemoveAt(list.Count - 1);

            return list;
        }
    }

    public class UID_flash_write_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            // The reply payload is not inspected: success is reported for any data, including an
            // empty list.
            Error = ErrorCode.ERR_OK;
        }
    }

    public class UID_flash_read_Receive : ReceiveDataInterface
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

    public class UID_flash_read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> list = new List<byte>();

            return list;
        }
    }
}
