/*
 * Builds an FPGA FLASH write request: area index, start address, the length of Data, then the data
 * bytes.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class FPGA_FLASH_write_Send : SendDataInterface
     {
          public byte AreaIndex;
          public UInt32 StartAddress;
          public byte[] Data;
     
          public FPGA_FLASH_write_Send()
          {
               AreaIndex = 0;
               StartAddress = 0;
               // Starts empty so that CodePacket can read Data.Length before any data is assigned.
               Data = new byte[0];
          }

          public List<byte> CodePacket()
          {
               List<byte> data = new List<byte>();
               data.Add(AreaIndex);
               PutVariable.PutUint32(ref data, StartAddress);	
               // The length is read from Data at call time. A 64-byte array gives a header value
               // of 64 and a 73-byte packet.
               PutVariable.PutUint32(ref data, (uint)Data.Length);	
               data.AddRange(Data);
               return data;
          }
     }
}
