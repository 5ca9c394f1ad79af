using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class LED_Write_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        /// <summary>
        /// Success is assumed whatever the reply payload holds.
        /// </summary>
        public void DecodePacket(List<byte> data)
        {
            Error = ErrorCode.ERR_OK;
        }

    }

    public class LED_Write_Send : SendDataInterface
    {
        public byte LED_mode;
        public ushort Level;
        /// <summary>
        /// Layout is the mode byte and then a 16-bit level, 3 bytes in all.
        /// </summary>
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            data.Add(LED_mode);
            PutVariable.PutUint16(ref data, Level);
            return data;
        }

    }


}
