/*
 * Defines the smoothing write command payloads. The request is three bytes: sensor index,
 * measurement smoothing and pixel smoothing. The reply holds only the sensor index.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class Smooth_Write_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // An empty or null reply throws on the first index and is reported as ErrParsingError.
            try
            {
                SensorIndex = data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }
    }
    public class Smooth_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public byte MeasurementSmooth;
        public byte PixelSmooth;
        //--------------------------------------------------------------------------------------------------
        public List<byte> CodePacket()
        {
            // No range check is made here, so both smoothing values go out exactly as given. The
            // read command reports the maxima a caller can compare them against first.
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            tmp.Add(MeasurementSmooth);
            tmp.Add(PixelSmooth);
            return tmp;
        }

    };
}
