/*
 * Requests the CCT value of one sensor with a request holding only the sensor index. The reply is
 * decoded into that index and one float.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class ReadCCT_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public float CCT;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // Byte 0 is the sensor index and the CCT float follows at offset 1. If either read
                // throws, the catch sets ErrParsingError instead of letting the exception escape.
                SensorIndex = data[0];
                CCT = GetVariable.GetFloat(data, 1);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class ReadCCT_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex} ;
        }

    }


}
