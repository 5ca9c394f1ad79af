/*
 * Reply decoder for the ExtSlowFLASH write command; the payload is not inspected.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class ExtSlowFLASH_write_Receive : ReceiveDataInterface
     {
          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               // Every reply, even an empty one, is taken as success.
               Error = ErrorCode.ERR_OK;
          }
     }
}
