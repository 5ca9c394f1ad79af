/*
 * Encodes a create-file request and decodes the reply, which returns the drive index and the index
 * of the new file. The Send side appends its fields in a fixed order that defines the payload
 * layout. The Receive side reads the reply at fixed offsets and turns a failed read into
 * ErrParsingError instead of an exception.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{
    public class FSIO_CreateFile_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte DriveIndex;
        public ushort FileIndex;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // Drive index is at offset 0 and the file index is read from offset 1. If a read
                // throws, the catch sets ErrParsingError, and DriveIndex may already hold its new
                // value.
                DriveIndex = data[0];
                FileIndex = GetVariable.GetUint16(data, 1);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class FSIO_CreateFile_Send : SendDataInterface
    {
        public byte DriveIndex;
        public string fileName = "";
        public bool DependedOnItem;
        public ushort DependenceIndex;
        public uint fileSize;
        public ushort fileVersion;
        public ushort fileAtributes;
        public uint creationTimestamp;
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            data.Add(DriveIndex);
            // The flag becomes one byte: 1 for true, 0 for false.
            data.Add((byte)(DependedOnItem ? 1:0));
            PutVariable.PutUint16(ref data,DependenceIndex);
            PutVariable.PutUint32(ref data,fileSize);
            PutVariable.PutUint16(ref data,fileVersion);
            PutVariable.PutUint16(ref data,fileAtributes);
            PutVariable.PutUint32(ref data,creationTimestamp);
            // The name comes after every numeric field, with 32 passed as its size argument.
            // Moving any line in this method changes the payload layout.
            PutVariable.PutString(ref data,fileName,32);
            return data;
        }

    }


}
