/*
 * Asynchronous UID commands. Each method builds a CommandGeneric_AsyncSend for one UID command
 * code, sends the request with the given timeout and callback, and hands the returned receiver to
 * AddAsyncPacketToPool so the base class keeps it until it is done. HW_UID_read takes its callback
 * type from the using static import for HW_UID_read_Receive, while the other two name their
 * delegate types in full.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;
using static CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async.CommandGeneric_AsyncReceive<
    CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID.HW_UID_read_Receive>;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID
{
    public class UID_Async : Async_API_Base
    {
        public void HW_UID_read(CommTarget commTarget, int timeout, DlgOnAsyncDataReceived OnReceived)
        {
            var generator = new CommandGeneric_AsyncSend<HW_UID_read_Send, HW_UID_read_Receive>((uint)CommandCodes.UID.HW_UID_read);
            var receiver = generator.SendAsync(commTarget, new HW_UID_read_Send(), timeout, OnReceived);
            // A null receiver is skipped by AddAsyncPacketToPool and never enters the pool.
            AddAsyncPacketToPool(receiver);
        }

        public void UID_flash_read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<UID_flash_read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var generator = new CommandGeneric_AsyncSend<UID_flash_read_Send, UID_flash_read_Receive>((uint)CommandCodes.UID.UID_flash_read);
            var receiver = generator.SendAsync(commTarget, new UID_flash_read_Send(), timeout, OnReceived);
            AddAsyncPacketToPool(receiver);
        }

        public void UID_flash_write(CommTarget commTarget, UID_flash_write_Send param, int timeout, CommandGeneric_AsyncReceive<UID_flash_write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // Write code 0x21 and read code 0xA1 come from CommandCodes.UID; param carries the UID
            // text to store.
            var generator = new CommandGeneric_AsyncSend<UID_flash_write_Send, UID_flash_write_Receive>((uint)CommandCodes.UID.UID_flash_write);
            var receiver = generator.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(receiver);
        }
    }
}
