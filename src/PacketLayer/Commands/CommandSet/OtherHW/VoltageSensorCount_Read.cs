/*
 * Asks for the number of voltage sensors by sending the fixed index 254, then decodes the reply as
 * the echoed index and the count. The result is marked ErrParsingError when the echo is not 254 or
 * the reply has fewer than two bytes.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;


namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class VoltageSensorCount_Read_Send : SendDataInterface
    {

        public List<byte> CodePacket()
        {
            var data = new List<byte>
            {
                this.SensorIndex
            };
            return data;
        }
        /// <summary>
        /// Private with no setter, so every request carries 254.
        /// </summary>
        byte SensorIndex = 254;
    }
    public class VoltageSensorCount_Read_Receive : ReceiveDataInterface
    {
        byte SensorIndex;
        public byte SensorCount;

        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                SensorCount = data[1];

                // On a mismatch, SensorCount still holds the byte read from data[1], so callers
                // must check Error before using it.
                if (SensorIndex != 254)
                {
                    Error = ErrorCode.ErrParsingError;
                }
                else
                {
                    Error = ErrorCode.ERR_OK;
                }
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
                return;
            }
        }
    }
}
