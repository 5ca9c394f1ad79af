/*
 * Defines the offset write command payloads. The request is the sensor index byte followed by the
 * 16-bit offset appended through PutVariable, and the reply carries back only the sensor index.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class SpectralSensorOffset_Write_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // An empty or null reply throws on the first index and ends as ErrParsingError. Any
            // bytes after the first are ignored.
            try
            {
                SensorIndex = data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }
    }
    public class SpectralSensorOffset_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public ushort Offset;

        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            // PutUint16 is called after the index is added, so the offset follows the index in the
            // payload.
            PutVariable.PutUint16(ref tmp, Offset);
            return tmp;
        }

    };
}
