/*
 * Reply decoder for the FPGA FLASH erase command; the payload is ignored.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class FPGA_FLASH_erase_Receive : ReceiveDataInterface
     {
          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               // Any reply, including an empty list, yields ERR_OK, because no path sets a failure
               // code.
               Error = ErrorCode.ERR_OK;
          }
     }
}
