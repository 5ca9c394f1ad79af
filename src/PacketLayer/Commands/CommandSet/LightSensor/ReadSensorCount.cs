/*
 * Asks for the sensor count with an empty request and decodes a single-byte count from the reply.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class ReadSensorCount_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorCount;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // Only byte 0 is read, so extra bytes are ignored. An empty list makes the indexer
                // throw, which gives ErrParsingError.
                SensorCount = data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class ReadSensorCount_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            // An empty list, not null, is returned, so the request is a payload of zero bytes.
            return new List<byte>() {} ;
        }

    }


}
