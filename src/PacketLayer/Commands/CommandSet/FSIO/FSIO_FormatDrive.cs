/*
 * Encodes a format-drive request as a single byte, the drive index, and treats any reply as
 * success.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{
    public class FSIO_FormatDrive_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            // No payload is read; Error is set to ERR_OK whatever the list holds.
            Error = ErrorCode.ERR_OK;
        }

    }

    public class FSIO_FormatDrive_Send : SendDataInterface
    {
        public byte DriveIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { DriveIndex} ;
        }

    }


}
