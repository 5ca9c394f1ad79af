/*
 * Builds the ExtSlowFLASH erase request payload: one byte, the area index to erase.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class ExtSlowFLASH_erase_Send : SendDataInterface
     {
          public byte AreaIndex;
     
          public ExtSlowFLASH_erase_Send()
          {
               // Area 0 is erased unless the caller sets AreaIndex before CodePacket runs.
               AreaIndex = 0;
          }

          public List<byte> CodePacket()
          {
               return new List<byte> { AreaIndex };
          }
     }
}
