/*
 * Defines the gain read command payloads. The request is the sensor index byte, and the reply is
 * that index followed by one gain byte that is turned into a bool.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class SpectralSensorGain_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public bool Gain;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // A reply of fewer than two bytes fails on an index and is reported as
            // ErrParsingError.
            try
            {
                SensorIndex = data[0];
                // Any nonzero byte counts as true, so 0x01 and 0xFF both decode to true and only
                // 0x00 decodes to false.
                Gain = data[1] == 0 ? false : true;
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }
    public class SpectralSensorGain_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        //--------------------------------------------------------------------------------------------------
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            return tmp;
        }
    };
}
