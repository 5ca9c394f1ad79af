/*
 * Decodes an ExtSlowFLASH read reply laid out as one area byte, a 4-byte start address, a 4-byte
 * size and then the data. The header echoes the request, and the data length must equal the echoed
 * size.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class ExtSlowFLASH_read_Receive : ReceiveDataInterface
     {
          public byte AreaIndex;
          public UInt32 StartAddress;
          public UInt32 Size;
          public byte[] Data;

          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               try {
                    AreaIndex = data[0];	// this is just confirmation - it equals the request value
    		          StartAddress = GetVariable.GetUint32(data, 1);	// this is just confirmation - it equals the request value
    		          Size = GetVariable.GetUint32(data, 5); // this is just confirmation - it equals the request value
                    
                    // For a 16-byte read, the reply must hold 9 + 16 = 25 bytes. Any other length
                    // gives ErrParsingError, and Data keeps its previous value.
                    if((data.Count-9) != Size) {
                         Error = ErrorCode.ErrParsingError;
                         return;
                    }

                    List<byte> data2 = new List<byte>();
                    // Copies everything after the 9-byte header into Data.
                    for(int iii=9;iii< data.Count;iii++) {
                         data2.Add(data[iii]);
                    }
                    Data = data2.ToArray();
                    
                    Error = ErrorCode.ERR_OK;
               }
               catch {
                    // Exceptions while reading the header, for example from an empty reply, end
                    // here as a parsing error.
                    Error = ErrorCode.ErrParsingError;
               }
          }
     }
}
