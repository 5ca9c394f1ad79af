/*
 * Builds the AppRun request payload, a single byte holding AreaIndex.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class AppRun_Send : SendDataInterface
     {
          public byte AreaIndex;
     
          public AppRun_Send()
          {
               // Area 0 is sent unless AreaIndex is set before CodePacket is called.
               AreaIndex = 0;
          }

          public List<byte> CodePacket()
          {
               return new List<byte>{AreaIndex};
          }
     }
}
