/*
 * Reply decoder for the ExtSlowFLASH erase command; the payload is ignored and success is
 * recorded.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class ExtSlowFLASH_erase_Receive : ReceiveDataInterface
     {
          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               // Any reply, including an empty one, gives ERR_OK, because nothing is checked.
               Error = ErrorCode.ERR_OK;
          }
     }
}
