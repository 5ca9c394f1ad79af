/*
 * Requests the DUV value of one sensor, sending only its index. The reply is decoded into the
 * index and a single float.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class Read_CIE1976_DUV_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public float DUV;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // The float starts at offset 1. If reading it throws, the catch sets
                // ErrParsingError while SensorIndex keeps its decoded value.
                DUV = GetVariable.GetFloat(data, 1);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class Read_CIE1976_DUV_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex} ;
        }

    }


}
