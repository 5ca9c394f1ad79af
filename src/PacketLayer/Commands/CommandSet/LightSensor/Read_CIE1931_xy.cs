/*
 * Requests the CIE1931 x and y values of one sensor with a one-byte request. The reply is decoded
 * into the index and two floats.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class Read_CIE1931_xy_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public float x;
        public float y;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // x starts at offset 1 and y at offset 5, four bytes apart. If reading y throws, x
                // keeps its new value and Error becomes ErrParsingError.
                x = GetVariable.GetFloat(data, 1);
                y = GetVariable.GetFloat(data, 5);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class Read_CIE1931_xy_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex} ;
        }

    }


}
