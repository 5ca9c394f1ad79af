/*
 * Defines the hardware GUID read command payloads. The request is empty, and the whole reply
 * payload, whatever its length, is copied into the GUID byte array.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    public class HW_GUID_read_Receive : ReceiveDataInterface
    {
        /// <summary>
        /// Starts as an empty array, so the field is not null before a decode.
        /// </summary>
        public byte[] GUID = new byte[0];
        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // There is no length check. An empty payload gives an empty GUID with ERR_OK, and
                // only a null list fails, leaving the previous array in place.
                GUID = data.ToArray();
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }
    }
    public class HW_GUID_read_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            return tmp;
        }

    };
}
