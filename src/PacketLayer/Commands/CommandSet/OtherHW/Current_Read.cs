/*
 * Holds two request/reply pairs. The first asks for the number of current sensors by sending the
 * fixed index 254 and checks that the reply echoes it. The second reads one sensor's current as a
 * float that follows the echoed index. Both record decoding exceptions as ErrParsingError.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class CurrentSensorCount_Read_Send : SendDataInterface
    {
        /// <summary>
        /// Private and preset, so every count request carries 254 whatever the caller does, and the
        /// decoder below expects the same value back.
        /// </summary>
        private byte SensorIndex = 254;

        public List<byte> CodePacket()
        {
            return new List<byte> { SensorIndex };
        }
    }

    public class CurrentSensorCount_Read_Receive : ReceiveDataInterface
    {
        private byte SensorIndex;
        public byte SensorCount;

        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                SensorCount = data[1];

                // 0xfe is 254, the value sent. Any other echo is reported as ErrParsingError,
                // though SensorCount still holds the byte that was read.
                if (SensorIndex != 0xfe)
                    Error = ErrorCode.ErrParsingError;
                else
                    Error = ErrorCode.ERR_OK;

            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }

    public class Current_Read_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex };
        }
    }

    public class Current_Read_Receive : ReceiveDataInterface
    {
        public byte SensorIndex;
        public float Current_mA;

        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // If the reply is too short for the float, SensorIndex has already been updated
                // when the error is recorded.
                Current_mA = GetVariable.GetFloat(data, 1);

                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
