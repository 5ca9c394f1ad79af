/*
 * Builds a two-byte request, the light index followed by the mode cast to a byte, and treats any
 * reply as success without reading it.
 */
using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightModeWrite_Send : SendDataInterface
    {
        public byte LightIndex;
        public LightMode Mode;

        public List<byte> CodePacket()
        {
            // The index goes first and the mode second, the same order LightModeRead_Receive
            // decodes.
            var data = new List<byte>
            {
                LightIndex, (byte)Mode
            };
            return data;
        }
    }
    public class LightModeWrite_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            // The payload is ignored, so an empty or short reply still reports ERR_OK.
            Error = ErrorCode.ERR_OK;
        }
    }
}
