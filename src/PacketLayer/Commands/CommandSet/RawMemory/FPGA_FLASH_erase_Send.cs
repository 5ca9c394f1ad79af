/*
 * Builds the FPGA FLASH erase request payload: one byte holding AreaIndex.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class FPGA_FLASH_erase_Send : SendDataInterface
     {
          public byte AreaIndex;
     
          public FPGA_FLASH_erase_Send()
          {
               // Area 0 is sent unless the caller sets AreaIndex before CodePacket is called.
               AreaIndex = 0;
          }

          public List<byte> CodePacket()
          {
               return new List<byte> { AreaIndex };
          }
     }
}
