/*
 * Requests one raw channel of one sensor and decodes the reply into sensor index, channel and a
 * 16-bit value. Both directions carry the channel as a single byte cast to and from
 * RawDataChannels_t.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class ReadSensorRAWdata_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public byte SensorIndex;
        public RawDataChannels_t Channel;
        public ushort Value;
        public void DecodePacket(List<byte> data)
        {
            try
            {
                SensorIndex = data[0];
                // The enum cast accepts any byte. A channel number with no matching member is kept
                // as an unnamed value rather than causing a parse error.
                Channel = (RawDataChannels_t)data[1];
                // The value starts at offset 2, after the index and channel bytes.
                Value = GetVariable.GetUint16(data, 2);
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }

    }

    public class ReadSensorRAWdata_Send : SendDataInterface
    {
        public byte SensorIndex;
        public RawDataChannels_t Channel;
        public List<byte> CodePacket()
        {
            return new List<byte>() { SensorIndex, (byte)Channel} ;
        }

    }


}
