/*
 * Builds the payloads for the light source settings reload command. The request carries the chosen
 * ID_reload value as a 32-bit number; the reply carries nothing the client reads.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Utils.Variables;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightSettingsReload_Receive : ReceiveDataInterface
    {
        public ErrorCode Error { get; set; }
        public void DecodePacket(List<byte> data)
        {
            // The reply bytes are not read, so Error is ERR_OK whenever this runs.
            Error = ErrorCode.ERR_OK;
        }
    }

    public class LightSettingsReload_Send : SendDataInterface
    {
        public ID_reload ID;
        public List<byte> CodePacket()
        {
            var data = new List<byte>();
            // data is passed by ref so that PutUint32 can append the ID after casting it to uint.
            PutVariable.PutUint32(ref data, (uint)ID);
            return data;
        }
    }
}
