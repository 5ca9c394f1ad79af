/*
 * Defines the request and reply payloads of the integration time read command. The request holds
 * only the sensor index, one byte. The reply holds that index followed by four 32-bit values read
 * with GetVariable at offsets 1, 5, 9 and 13: the current time, the minimum, the maximum and the
 * step, all in microseconds. A full reply is therefore 17 bytes.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    public class IntegrationTime_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public uint IntegrationTime_us;
        public uint MinIntegrationTime_us;
        public uint MaxIntegrationTime_us;
        public uint IntegrationTimeStep_us;
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            // Any exception from an index or a GetVariable read is caught and reported as
            // ErrParsingError. Fields assigned before the failure keep their new values.
            try
            {
                SensorIndex = data[0];
                IntegrationTime_us = GetVariable.GetUint32(data, 1);
                MinIntegrationTime_us = GetVariable.GetUint32(data, 5);
                MaxIntegrationTime_us = GetVariable.GetUint32(data, 9);
                IntegrationTimeStep_us = GetVariable.GetUint32(data, 13);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }
    public class IntegrationTime_Read_Send : SendDataInterface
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
