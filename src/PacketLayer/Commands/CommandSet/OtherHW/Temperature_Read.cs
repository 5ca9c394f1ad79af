/*
 * Sends one sensor index and decodes the reply as the echoed index followed by a float temperature
 * read at offset 1. Any read past the reply's end is recorded as ErrParsingError.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class Temperature_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            var data = new List<byte>
            {
                SensorIndex
            };
            return data;
        }
    }
    public class Temperature_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public float Temperature_C;
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                // The echoed index is stored without being compared with the requested one.
                SensorIndex = data[0];
                // If this float read throws, SensorIndex has already been replaced while
                // Temperature_C keeps its earlier value.
                Temperature_C = GetVariable.GetFloat(data, 1);
                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
                return;
            }
        }
    }
}
