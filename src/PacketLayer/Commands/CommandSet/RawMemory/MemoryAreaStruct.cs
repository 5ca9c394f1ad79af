/*
 * Plain data holder describing one memory area as MemoryAreas_Receive fills it from a reply. Name
 * comes from a 32-byte field of that reply.
 */
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class MemoryAreaStruct
     {
          /////////////////
          //GENERAL AREA DESCRIPTION
          public byte AreaIndex;
          public UInt32 StartAddress;
          public UInt32 AreaSize;
          public AreaTypeT AreaType;
          public string Name;
     }
}
