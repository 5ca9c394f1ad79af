/*
 * Sends one sensor index and decodes the reply as the echoed index, a float voltage and an
 * unsigned 16-bit raw reading. Any exception during decoding becomes ErrParsingError.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class Voltage_Read_Send : SendDataInterface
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
    public class Voltage_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public float Voltage_V;
        public ushort VoltageInDigits;
        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // The float is read starting at offset 1, right after the echoed index byte.
                Voltage_V = GetVariable.GetFloat(data, 1);
                // The raw value is read at offset 5, after the index at 0 and the float starting
                // at 1. If only this read fails, SensorIndex and Voltage_V are already updated
                // when the error is recorded.
                VoltageInDigits = GetVariable.GetUint16(data, 5);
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
