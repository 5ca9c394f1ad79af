/*
 * Builds an MCU FLASH read request: the start address, then the byte count, each written by
 * PutVariable.PutUint32, with no area byte.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class MCU_FLASH_read_Send : SendDataInterface
     {
          public UInt32 StartAddress;
          public UInt32 Size;
     
          public MCU_FLASH_read_Send()
          {
               // Both values default to zero, so an unset request reads nothing from address 0.
               StartAddress = 0;
               Size = 0;
          }

          public List<byte> CodePacket()
          {
               List<byte> data = new List<byte>();
               PutVariable.PutUint32(ref data, StartAddress);	
               PutVariable.PutUint32(ref data, Size);
               return data;
          }
     }
}
