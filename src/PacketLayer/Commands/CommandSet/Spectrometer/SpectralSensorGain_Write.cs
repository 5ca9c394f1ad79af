/*
 * Defines the gain write command payloads. The request is two bytes, the sensor index and the gain
 * flag, and the first byte of the reply is read back as the sensor index.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class SpectralSensorGain_Write_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // Only the first byte is read. An empty or null reply is caught and reported as
            // ErrParsingError, and any further bytes are ignored.
            try
            {
                SensorIndex = data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }
    }
    public class SpectralSensorGain_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public bool Gain;
        /// <summary>
        /// Always produces exactly two bytes, so the payload size does not depend on the gain
        /// value.
        /// </summary>
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            // The encoded byte is 1 when Gain is true and 0 when it is false, as the read side
            // decodes it.
            tmp.Add((byte)(Gain ? 1 : 0));
            return tmp;
        }

    };
}
