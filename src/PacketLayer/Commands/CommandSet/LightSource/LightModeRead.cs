/*
 * Packs one light index into the request and decodes the reply as the echoed index in byte 0 and
 * the mode in byte 1. Any exception during decoding is caught and recorded as ErrParsingError.
 */
using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightModeRead_Send : SendDataInterface
    {
        public byte LightIndex;

        public List<byte> CodePacket()
        {
            var data = new List<byte>
            {
                LightIndex
            };
            return data;
        }
    }
    public class LightModeRead_Receive : ReceiveDataInterface
    {
        public byte LightIndex;
        public LightMode Mode;


        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                LightIndex = data[0];
                // The enum cast does not check that the byte names a defined LightMode member, so
                // any value from 0 to 255 is stored as is.
                Mode = (LightMode)data[1];
                this.Error = ErrorCode.ERR_OK;
            }
            catch
            {
                // On a one-byte reply, LightIndex already holds the new byte when this runs, while
                // Mode keeps its old value.
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
