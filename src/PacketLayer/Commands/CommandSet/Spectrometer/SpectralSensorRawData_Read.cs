/*
 * Defines the raw data read command payloads. The request is the sensor index, a mode byte fixed
 * at 0x01 and a 16-bit period that stays 0, since both of the last two are private and never
 * assigned. The reply starts with the sensor index and a remaining-measurements byte. Every
 * following pair of bytes is decoded as one 16-bit sample.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class SpectralSensorRawData_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public byte RemainingMeasurements;
        /// <summary>
        /// Samples are appended to this list, which is created with the object and not cleared in
        /// DecodePacket. It therefore accumulates the samples of every packet decoded into the same
        /// instance.
        /// </summary>
        public List<ushort> RawData = new List<ushort>();
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                RemainingMeasurements = data[1];
                // The loop starts after the two header bytes and steps by two. For example, a
                // ten-byte reply gives i = 2, 4, 6, 8 and so four samples. A reply of exactly two
                // bytes adds nothing to RawData.
                for (int i = 2; i < data.Count; i += 2)
                {
                    RawData.Add(GetVariable.GetUint16(data, i));
                }
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }
    public class SpectralSensorRawData_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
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
