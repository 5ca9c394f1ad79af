/*
 * Blocking counterparts of UID_Async. Each call builds a fresh CommandGeneric_Sync for one UID
 * command code and returns whatever SendSync yields for the given target and timeout, with no
 * state kept between calls.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID
{
    public class UID_Sync
    {
        public HW_UID_read_Receive HW_UID_read(CommTarget commTarget, int timeout)
        {
            CommandGeneric_Sync<HW_UID_read_Send, HW_UID_read_Receive> generator = new CommandGeneric_Sync<HW_UID_read_Send, HW_UID_read_Receive>((uint)CommandCodes.UID.HW_UID_read);
            return generator.SendSync(commTarget, new HW_UID_read_Send(), timeout);
        }

        public UID_flash_read_Receive UID_flash_read(CommTarget commTarget, int timeout)
        {
            CommandGeneric_Sync<UID_flash_read_Send, UID_flash_read_Receive> generator = new CommandGeneric_Sync<UID_flash_read_Send, UID_flash_read_Receive>((uint)CommandCodes.UID.UID_flash_read);
            return generator.SendSync(commTarget, new UID_flash_read_Send(), timeout);
        }

        public UID_flash_write_Receive UID_flash_write(CommTarget commTarget, UID_flash_write_Send param, int timeout)
        {
            CommandGeneric_Sync<UID_flash_write_Send, UID_flash_write_Receive> generator = new CommandGeneric_Sync<UID_flash_write_Send, UID_flash_write_Receive>((uint)CommandCodes.UID.UID_flash_write);
            // Only this call carries a payload: the UID string in param, coded by
            // UID_flash_write_Send.CodePacket. The two read calls send empty payloads.
            return generator.SendSync(commTarget, param, timeout);
        }
    }
}
