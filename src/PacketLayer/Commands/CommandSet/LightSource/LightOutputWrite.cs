/*
 * Defines the per-output record (index, PWM, DAC) and serializes a write request as the light
 * index followed by one entry per channel. Each entry is the output index byte, then PWM and DAC
 * appended through PutVariable.PutUint16. The matching reply is accepted as success without being
 * inspected.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightOutputChannel
    {
        public byte OutputIndex;
        public ushort PWM;
        public ushort DAC;

        public LightOutputChannel(byte index, ushort pwm, ushort dac)
        {
            OutputIndex = index;
            PWM = pwm;
            DAC = dac;
        }
    }
    public class LightOutputWrite_DAC_PWM_Send : SendDataInterface
    {
        public byte LightIndex;
        public List<LightOutputChannel> Channel;
       public LightOutputWrite_DAC_PWM_Send()
        {
            // Initialized empty, so CodePacket on a fresh instance yields a payload holding only
            // LightIndex.
            Channel = new List<LightOutputChannel>();
        }
        public List<byte> CodePacket()
        {
            var data = new List<byte>();
            data.Add(LightIndex);

            // Channels are written in list order, each as index, then PWM, then DAC, the same
            // field order the read reply is decoded in.
            foreach (LightOutputChannel element in Channel)
            {
                data.Add(element.OutputIndex);

                PutVariable.PutUint16(ref data, element.PWM);
                PutVariable.PutUint16(ref data, element.DAC);
            }

            return data;
        }
    }
    public class LightOutputWrite_DAC_PWM_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            // The reply payload is never read, so any reply counts as ERR_OK.
            Error = ErrorCode.ERR_OK;
        }
    }
}
