/*
 * Builds an ExtSlowFLASH read request: the area index, then the start address and the byte count,
 * each written by PutVariable.PutUint32. The reply decoder expects this same 9-byte header echoed
 * back.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class ExtSlowFLASH_read_Send : SendDataInterface
     {
          public byte AreaIndex;
          public UInt32 StartAddress;
          public UInt32 Size;
     
          public ExtSlowFLASH_read_Send()
          {
               // All fields start at zero, so an unset request asks for zero bytes at address 0 of
               // area 0.
               AreaIndex = 0;
               StartAddress = 0;
               Size = 0;
          }

          public List<byte> CodePacket()
          {
               List<byte> data = new List<byte>();
               data.Add(AreaIndex);
               PutVariable.PutUint32(ref data, StartAddress);	
               PutVariable.PutUint32(ref data, Size);
               return data;
          }
     }
}
