/*
 * Builds the FPGA state query, which has no payload. CodePacket is an explicit interface
 * implementation, so it can be called only through SendDataInterface.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class FPGA_state_Send : SendDataInterface
     {
          List<byte> SendDataInterface.CodePacket()
          {
               return new List<byte>();
          }
     }
}
