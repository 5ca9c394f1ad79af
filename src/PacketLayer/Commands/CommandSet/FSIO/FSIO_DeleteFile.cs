/*
 * Encodes a delete-file request as the drive index followed by the 16-bit file index, and accepts
 * a reply with no fields to decode.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{
    public class FSIO_DeleteFile_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            // The payload is never read, so Error is ERR_OK for any data, including an empty list.
            Error = ErrorCode.ERR_OK;
        }

    }

    public class FSIO_DeleteFile_Send : SendDataInterface
    {
        public byte DriveIndex;
        public ushort FileIndex;
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            data.Add(DriveIndex);
            PutVariable.PutUint16(ref data, FileIndex);
            return data;
        }

    }


}
