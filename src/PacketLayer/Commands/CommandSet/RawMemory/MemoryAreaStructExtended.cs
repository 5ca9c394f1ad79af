/*
 * Adds the two 16-bit fields that appear only in the extended memory-areas reply layout.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
     public class MemoryAreaStructExtended : MemoryAreaStruct
     {
          public ushort TransferBlockSize;
          public ushort SectorSize;
     }
}
