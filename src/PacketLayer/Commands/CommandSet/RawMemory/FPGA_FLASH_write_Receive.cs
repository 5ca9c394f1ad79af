/*
 * Reply decoder for the FPGA FLASH write command; the payload is never read.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class FPGA_FLASH_write_Receive : ReceiveDataInterface
     {
          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               // Every reply, even an empty one, sets ERR_OK.
               Error = ErrorCode.ERR_OK;
          }
     }
}
