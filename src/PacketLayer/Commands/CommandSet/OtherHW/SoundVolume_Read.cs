/*
 * Sends an empty request and takes the first reply byte as the volume. An empty reply makes the
 * index throw, which is caught and recorded as ErrParsingError with Volume unchanged.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class SoundVolume_Read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            return data;
        }
    }
    public class SoundVolume_Read_Receive : ReceiveDataInterface
    {
        public byte Volume;
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                // Bytes after the first are ignored.
                Volume = data[0];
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
