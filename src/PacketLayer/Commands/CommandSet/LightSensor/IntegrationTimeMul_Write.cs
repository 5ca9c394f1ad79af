/*
 * Encodes a write of a sensor's integration-time multiplier as the sensor index followed by the
 * 16-bit multiplier, and treats any reply as success.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class IntegrationTimeMul_Write_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            // The reply is not inspected, so ERR_OK here carries no information from the payload.
            Error = ErrorCode.ERR_OK;
        }

    }

    public class IntegrationTimeMul_Write_Send : SendDataInterface
    {
        public byte SensorIndex;
        public ushort IntegrationTimeMul;
        public List<byte> CodePacket()
        {
            List<byte> data = new List<byte>();
            data.Add(SensorIndex);
            // The sensor index must come before the multiplier, because the order of appends is
            // the wire layout.
            PutVariable.PutUint16(ref data, IntegrationTimeMul);
            return data;
        }

    }


}
