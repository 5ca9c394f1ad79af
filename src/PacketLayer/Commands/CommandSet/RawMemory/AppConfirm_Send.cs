using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     /// <summary>
     /// Builds the AppConfirm request payload, which is exactly one byte: the area index.
     /// </summary>
     public class AppConfirm_Send : SendDataInterface
     {
          public byte AreaIndex;
     
          public AppConfirm_Send()
          {
               // Area 0 is sent unless the caller sets AreaIndex before CodePacket is called.
               AreaIndex = 0;
          }

          public List<byte> CodePacket()
          {
               return new List<byte> { AreaIndex };
          }
     }
}
