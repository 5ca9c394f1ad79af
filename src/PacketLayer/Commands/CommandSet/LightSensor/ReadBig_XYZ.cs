/*
 * Requests the X, Y and Z values of one sensor with a one-byte request holding its index. The
 * reply is decoded into that index and three floats.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class ReadBig_XYZ_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public float X;
        public float Y;
        public float Z;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // Floats are read at offsets 1, 5 and 9, four bytes apart after the index byte, so
                // the reply needs 13 bytes to hold them all. If any read throws, Error becomes
                // ErrParsingError, and fields read before the failure keep their values.
                X = GetVariable.GetFloat(data, 1);
                Y = GetVariable.GetFloat(data, 5);
                Z = GetVariable.GetFloat(data, 9);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class ReadBig_XYZ_Send : SendDataInterface
    {
        public byte SensorIndex;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex} ;
        }

    }


}
