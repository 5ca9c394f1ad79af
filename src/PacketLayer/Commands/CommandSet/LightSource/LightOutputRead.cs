/*
 * Requests the output settings of one light and decodes the reply as the light index followed by
 * five-byte channel records. Each record holds an output index byte, then PWM and DAC values read
 * as 16-bit numbers. Decoding fills a new list and replaces Channel only after every record has
 * been read.
 */
using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightOutputRead_DAC_PWM_Send : SendDataInterface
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
    public class LightOutputRead_DAC_PWM_Receive : ReceiveDataInterface
    {
        public LightOutputRead_DAC_PWM_Receive()
        {
            // Starts as an empty list so Channel is not null before the first successful decode.
            Channel = new List<LightOutputChannel>();
        }
        public byte LightIndex;
        public List<LightOutputChannel> Channel;
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data) 
        {
            try
            {
                LightIndex = data[0];

                var newList = new List<LightOutputChannel>();

                // Integer division drops an incomplete trailing record. For example, 13 bytes give
                // (13 - 1) / 5 = 2 channels and the last two bytes are ignored, and a reply
                // holding only the index gives zero channels.
                var count = (data.Count - 1) / 5;

                for (int i = 0; i < count; i++)
                {
                     // Record i starts at offset i*5+1. For i = 1 the output index is byte 6, PWM
                     // is read at offset 7 and DAC at offset 9.
                     newList.Add(new LightOutputChannel(data[i * 5 + 1], GetVariable.GetUint16(data, i * 5 + 2), GetVariable.GetUint16(data, i * 5 + 4)));
                }

                // Assigned last, so a parse that throws leaves the previous Channel list in place.
                Channel = newList;
                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }

}
