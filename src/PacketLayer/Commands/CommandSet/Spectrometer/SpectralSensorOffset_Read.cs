/*
 * Defines the offset read command payloads. The request is the sensor index byte. The reply is
 * that index followed by a 16-bit offset read by GetVariable from offset 1, three bytes in all.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class SpectralSensorOffset_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public ushort Offset;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // Any exception from the index or the GetUint16 read is caught as ErrParsingError.
            // SensorIndex may already hold the new value by then.
            try
            {
                SensorIndex = data[0];
                Offset = GetVariable.GetUint16(data, 1);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }
    public class SpectralSensorOffset_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            return tmp;
        }
    };
}
