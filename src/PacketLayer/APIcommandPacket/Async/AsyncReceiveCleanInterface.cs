/*
 * Contract exposing a done flag and a method to prepare a packet for disposal.
 */
namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async 
{
    // for drivers need it
    public interface AsyncReceiveCleanInterface
    {
        bool GetPacketEventDoneFlag();
        void PrepareToDestroyPacket();
    }
}
