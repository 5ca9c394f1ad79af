/*
 * Decodes an MCU FLASH read reply laid out as a 4-byte start address, a 4-byte size and the data
 * bytes, with no area byte. The header echoes the request.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class MCU_FLASH_read_Receive : ReceiveDataInterface
     {
          public UInt32 StartAddress;
          public UInt32 Size;
          public byte[] Data;

          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               try {
    		          StartAddress = GetVariable.GetUint32(data, 0);	// this is just confirmation - it equals the request value
    		          Size = GetVariable.GetUint32(data, 4); // this is just confirmation - it equals the request value
                    
                    // Size must equal what follows the 8-byte header. A 10-byte read needs an
                    // 18-byte reply; otherwise the result is ErrParsingError and Data is left
                    // unchanged.
                    if((data.Count-8) != Size) {
                         Error = ErrorCode.ErrParsingError;
                         return;
                    }

                    List<byte> data2 = new List<byte>();
                    // Copies the bytes after the header into Data.
                    for(int iii=8;iii< data.Count;iii++) {
                         data2.Add(data[iii]);
                    }
                    Data = data2.ToArray();
                    
                    Error = ErrorCode.ERR_OK;
               }
               catch {
                    // Exceptions raised while reading the header end here as a parsing error.
                    Error = ErrorCode.ErrParsingError;
               }
          }
     }
}
