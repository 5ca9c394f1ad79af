/*
 * Defines the integration time write command payloads. The request is the sensor index byte
 * followed by the new time as a 32-bit value appended through PutVariable, five bytes in all, and
 * the reply carries only the sensor index.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class IntegrationTime_Write_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // Only the first byte is read, so an empty or null reply is the only input that fails
            // here, and it yields ErrParsingError. Extra bytes are ignored.
            try
            {
                SensorIndex = data[0];
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }
    }
    public class IntegrationTime_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public uint IntegrationTime_us;
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            tmp.Add(SensorIndex);
            // PutUint32 is called after the index is added, so the time follows the index in the
            // payload.
            PutVariable.PutUint32(ref tmp, IntegrationTime_us);
            return tmp;
        }

    };
}
