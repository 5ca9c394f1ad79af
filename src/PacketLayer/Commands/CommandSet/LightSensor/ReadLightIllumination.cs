/*
 * Requests the illumination reading of one sensor, sending only its index. The reply is decoded
 * into the index and one float.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class ReadLightIllumination_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public float Illumination;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // The float starts right after the index byte. If a read throws, the catch sets
                // ErrParsingError, and SensorIndex may keep a value decoded before the failure.
                SensorIndex = data[0];
                Illumination = GetVariable.GetFloat(data, 1);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class ReadLightIllumination_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex} ;
        }

    }


}
