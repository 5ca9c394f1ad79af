/*
 * Reply decoder for the AppRun command; the reply payload is never read.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class AppRun_Receive : ReceiveDataInterface
     {
          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               // Every call sets ERR_OK whatever bytes arrived, even an empty list.
               Error = ErrorCode.ERR_OK;
          }
     }
}
