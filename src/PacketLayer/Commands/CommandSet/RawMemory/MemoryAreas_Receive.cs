/*
 * Parses the memory-areas reply in one of two layouts, chosen by its first byte, and fills
 * memoryArea with one record per area. The bytes 0xFF then 0x01 select the extended layout: the
 * count is in the third byte, and the records are 46 bytes each, built as
 * MemoryAreaStructExtended. Any other first byte is the count itself, and the records are 42
 * bytes. Any exception ends as ErrParsingError.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class MemoryAreas_Receive : ReceiveDataInterface
     {
          // io data
          public byte NumberOfAreas;
          public MemoryAreaStruct[] memoryArea;
          public ErrorCode Error {
               get;set;
          }

          

          public void DecodePacket(List<byte> data)
          {
               try {
                    // Because 0xFF selects the extended layout, a plain reply cannot announce 255
                    // areas.
                    if(data[0] == 0xFF) {
                         if(data[1] == 0x01) {

                              NumberOfAreas = data[2];
                              if(NumberOfAreas>0) {
                                   // The array's runtime type is the extended class, so callers
                                   // can cast its elements to reach TransferBlockSize and
                                   // SectorSize.
                                   memoryArea = new MemoryAreaStructExtended[NumberOfAreas];
                                   int Step = 46;
                                   for(int iii=0;iii<NumberOfAreas;iii++) {
                                        var temp = new MemoryAreaStructExtended();

                                        // Record iii starts at 3 + 46*iii. For the second area,
                                        // the index byte is data[49], the start address begins at
                                        // data[50] and the name field at data[63].
                                        temp.AreaIndex = data[3+iii*Step+0];
                                        temp.StartAddress = GetVariable.GetUint32(data, 4+iii*Step);
                                        temp.AreaSize = GetVariable.GetUint32(data, 8+iii*Step);
                                        temp.AreaType =(AreaTypeT)data[12+iii*Step+0];
                                        temp.TransferBlockSize =GetVariable.GetUint16(data, 13+iii*Step);
                                        temp.SectorSize =GetVariable.GetUint16(data, 15+iii*Step);
                                        temp.Name = GetVariable.GetString(data, 17+iii*Step, 32);
                                        memoryArea[iii] = temp;
                                   }
                              }
                              else {
                                   memoryArea = new MemoryAreaStruct[0];
                              }
                         }
                         else {
                              memoryArea = new MemoryAreaStruct[0];
                              // memoryArea is emptied before the throw, which the catch below
                              // turns into ErrParsingError.
                              throw new Exception("Parsing error - not supported");
                         }
                    }
                    else {
                         NumberOfAreas = data[0];
                         if(NumberOfAreas>0) {
                              memoryArea = new MemoryAreaStruct[NumberOfAreas];
                              int Step = 42;
                              for(int iii=0;iii<NumberOfAreas;iii++) {
                                   var temp = new MemoryAreaStruct();

                                   // Plain records also start at offset 3 and bytes 1 and 2 are
                                   // not read; with the 42-byte stride, the second record begins
                                   // at data[45].
                                   temp.AreaIndex = data[3+iii*Step+0];
                                   temp.StartAddress = GetVariable.GetUint32(data, 4+iii*Step);
                                   temp.AreaSize = GetVariable.GetUint32(data, 8+iii*Step);
                                   temp.AreaType =(AreaTypeT)data[12+iii*Step+0];
                                   temp.Name = GetVariable.GetString(data, 13+iii*Step, 32);
                                   memoryArea[iii] = temp;
                              }
                         }
                         else {
                              memoryArea = new MemoryAreaStruct[0];
                         }
                    }
                    Error = ErrorCode.ERR_OK;
               }
               catch {
                    // A reply too short for the announced count fails mid-loop, so memoryArea may
                    // already hold a new, partly filled array.
                    Error = ErrorCode.ErrParsingError;
               }
          }
     }
}
