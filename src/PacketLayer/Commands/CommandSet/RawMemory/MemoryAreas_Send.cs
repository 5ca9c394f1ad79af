/*
 * Builds the memory-areas query; CodePacket returns a new empty list on each call, so the request
 * carries no payload bytes.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class MemoryAreas_Send : SendDataInterface
     {
          public List<byte> CodePacket()
          {
               return new List<byte> {};
          }
     }
}
