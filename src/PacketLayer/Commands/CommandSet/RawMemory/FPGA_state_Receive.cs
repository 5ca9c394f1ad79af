/*
 * Decodes the FPGA state reply from its first byte into State; any bytes after the first are
 * ignored.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     /// <summary>
     /// The first reply byte is cast to FPGAstate without checking its range.
     /// </summary>
     public class FPGA_state_Receive : ReceiveDataInterface
     {
          public FPGAstate State;

          public ErrorCode Error {
               get;set;
          }

          public void DecodePacket(List<byte> data)
          {
               try {
                    // An empty reply throws here, so State keeps its previous value and Error
                    // becomes ErrParsingError.
                    State =(FPGAstate)data[0];
                    Error = ErrorCode.ERR_OK;
               }
               catch {
                    Error = ErrorCode.ErrParsingError;
               }
          }
     }
}
