/*
 * Defines the smoothing read command payloads. The request is the sensor index alone. The reply is
 * five single bytes in fixed order: the sensor index, the measurement smoothing, the pixel
 * smoothing, and the two maximum values for those settings.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class Smooth_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public byte MeasurementSmooth;
        public byte PixelSmooth;
        public byte MaxMeasurementSmooth;
        public byte MaxPixelSmooth;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // A reply shorter than five bytes makes an index throw, which is caught as
            // ErrParsingError after the earlier fields have already been filled. Bytes past the
            // fifth are ignored.
            try
            {
                SensorIndex = data[0];
                MeasurementSmooth = data[1];
                PixelSmooth = data[2];
                MaxMeasurementSmooth = data[3];
                MaxPixelSmooth = data[4];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }
    public class Smooth_Read_Send : SendDataInterface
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
