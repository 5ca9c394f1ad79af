/*
 * Defines the payloads for three light sensor exchanges: reading the integration time multiplier,
 * reading one LED's state and writing it. Each _Send class turns its public fields into a
 * List<byte> in field order. Each _Receive class parses the reply bytes back into public fields
 * and reports the outcome through Error instead of throwing.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Utils.Variables;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using System.Collections.Generic;
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    /// <summary>
    /// The reply must hold at least 15 bytes: the sensor index at offset 0, a 16-bit multiplier at
    /// offset 1, then three 32-bit values at offsets 3, 7 and 11.
    /// </summary>
    public class IntegrationTimeMul_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public UInt16 IntegrationTimeMul;
        public UInt32 MinIntegrationTime_us;
        public UInt32 MaxIntegrationTime_us;
        public UInt32 IntegrationTimeStep_us;

        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            // If the list is short or null, the read throws inside the try and Error becomes
            // ErrParsingError. Fields assigned before the failure keep their new values, so check
            // Error before using them.
            try
            {
                SensorIndex = data[0];
                IntegrationTimeMul = GetVariable.GetUint16(data, 1);
                MinIntegrationTime_us = GetVariable.GetUint32(data, 3);
                MaxIntegrationTime_us = GetVariable.GetUint32(data, 7);
                IntegrationTimeStep_us = GetVariable.GetUint32(data, 11);
                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }

    public class IntegrationTimeMul_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>
            {
                SensorIndex
            };
        }
    }

    public class LED_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public byte LEDindex;
        public LEDstate_t LEDstate;
        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                LEDindex = data[1];
                // Any nonzero state byte means on, so 0x01 and 0xFF both give LEDstate_t.on.
                if (data[2] > 0) LEDstate = LEDstate_t.on;
                else LEDstate = LEDstate_t.off;
                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }

    public class LED_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        public byte LEDindex;

        public List<byte> CodePacket()
        {
            return new List<byte>
            {
                SensorIndex,LEDindex
            };
        }
    }

    public class LED_Write_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        /// <summary>
        /// The reply bytes are ignored, so Error is ERR_OK whenever this runs.
        /// </summary>
        public void DecodePacket(List<byte> data) { Error = ErrorCode.ERR_OK; }
    }

    public class LED_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public byte LEDindex;
        public LEDstate_t LEDstate;

        public List<byte> CodePacket()
        {
            byte ledStatus;
            // Every state other than off is sent as 1, which matches the decode rule in
            // LED_Read_Receive.
            if (LEDstate == LEDstate_t.off) ledStatus = 0;
            else ledStatus = 1;
            return new List<byte>
            {
                SensorIndex,LEDindex,ledStatus
            };
        }      
    }
}
