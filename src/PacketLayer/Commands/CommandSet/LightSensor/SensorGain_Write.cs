/*
 * Encodes a gain change as two bytes, the sensor index and the SensorGain_t value. Any reply is
 * treated as success without being read.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class SensorGain_Write_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            Error = ErrorCode.ERR_OK;
        }

    }

    public class SensorGain_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public SensorGain_t SensorGain;
        public List<byte> CodePacket()
        {
            // The enum is narrowed to one byte, so this layout holds only while SensorGain_t
            // values fit in a byte.
            return new List<byte>() { SensorIndex,(byte)SensorGain} ;
        }

    }


}
