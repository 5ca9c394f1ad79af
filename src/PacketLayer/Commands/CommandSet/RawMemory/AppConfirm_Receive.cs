/*
 * Reply decoder for the AppConfirm command; DecodePacket never reads the payload and only records
 * success in Error.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class AppConfirm_Receive : ReceiveDataInterface
     {
          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               // Any payload, including an empty list, yields ERR_OK, because no path here sets a
               // failure code.
               Error = ErrorCode.ERR_OK;
          }
     }
}
