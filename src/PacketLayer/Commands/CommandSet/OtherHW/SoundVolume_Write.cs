/*
 * Sends the volume as a one-byte payload and reports success for any reply without looking at its
 * bytes.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class SoundVolume_Write_Send : SendDataInterface
    {
        /// <summary>
        /// The whole byte range 0 to 255 is sent as is, with no clamping here.
        /// </summary>
        public byte Volume;
        public List<byte> CodePacket()
        {
            return new List<byte>
            {
                this.Volume
            };
        }
    }
    public class SoundVolume_Write_Receive : ReceiveDataInterface
    {

        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            Error = ErrorCode.ERR_OK;
        }
    }
}
