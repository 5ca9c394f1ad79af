/*
 * Defines the sensor count read command, whose request is fixed rather than supplied by the
 * caller. The send object encodes index 0xFE, mode 0x01 and a 16-bit period that stays 0 because
 * nothing assigns it. The reply must echo 0xFE as its first byte, and its second byte is the
 * count.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class SpectralSensorCount_Read_Receive : ReceiveDataInterface
    {
        private byte SensorIndex;
        public byte SensorCount;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                SensorCount = data[1];
                // A reply whose first byte is not the 0xFE sent in the request is rejected with
                // ErrParsingError. SensorCount has already been set from the second byte by then.
                if (SensorIndex != 0xFE)
                { Error = ErrorCode.ErrParsingError; }
                else { Error = ErrorCode.ERR_OK; }
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }
    public class SpectralSensorCount_Read_Send : SendDataInterface
    {
        /// <summary>
        /// All three fields are private and never changed, so every instance encodes the same
        /// payload: index, mode, then the 16-bit period.
        /// </summary>
        private byte SensorIndex = 0xFE;
        private byte Mode = 0x01; //0: one shot, 1:continual
        private ushort ContinualPeriod_ms;
        //--------------------------------------------------------------------------------------------------
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            tmp.Add(Mode);
            PutVariable.PutUint16(ref tmp, ContinualPeriod_ms);
            return tmp;
        }
    };
}
