/*
 * Sends an empty request and decodes the reply as a capacity byte followed by a voltage read as a
 * float at offset 1. A reply too short for either read yields ErrParsingError rather than an
 * exception.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class BatteryState_Read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            return new List<byte>();
        }
    }

    public class BatteryState_Read_Receive : ReceiveDataInterface
    {
        public byte BatteryCapacity;
        public float BatteryVoltage;

        public ErrorCode Error { get; set; }

        public void DecodePacket(List<byte> data)
        {
            try
            {
                BatteryCapacity = data[0];
                // If this read throws, BatteryCapacity has already been overwritten while
                // BatteryVoltage keeps its earlier value.
                BatteryVoltage = GetVariable.GetFloat(data, 1);

                Error = ErrorCode.ERR_OK;
            }
            catch
            {
                Error = ErrorCode.ErrParsingError;
            }
        }
    }
}
