/*
 * Requests one sensor's gain setting with a one-byte request. The reply is decoded into the sensor
 * index and a SensorGain_t taken from byte 1.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class SensorGain_Read_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public SensorGain_t SensorGain;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // The byte is cast straight to SensorGain_t, so an undefined value is kept rather
                // than reported. Only a read that throws sets ErrParsingError.
                SensorGain = (SensorGain_t)data[1];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class SensorGain_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex} ;
        }

    }


}
