/*
 * Builds the FPGA run request, one byte holding the FPGArunData value cast to byte.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class FPGA_run_Send : SendDataInterface
     {
          public FPGArunData State;
     
          public FPGA_run_Send()
          {
               // Defaults to Stop, so an unchanged request sends the byte value of
               // FPGArunData.Stop.
               State = FPGArunData.Stop;
          }

          public List<byte> CodePacket()
          {
               return new List<byte> { (byte)State };
          }
     }
}
