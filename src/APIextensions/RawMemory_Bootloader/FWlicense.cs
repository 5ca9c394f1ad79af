/*
 * Writes, checks and clears a value kept in device flash against the UID the hardware reports, all
 * through one UID_Sync object. Writing copies the hardware UID into flash, checking reads both and
 * compares them, and deleting overwrites flash with a fixed filler. Each method returns the first
 * error that is not ERR_OK.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID;

namespace CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader
{
    public class FWlicense
    {
        private UID_Sync uID_Sync;
        /// <summary>
        /// Passed unchanged as the timeout of every UID_Sync call below.
        /// </summary>
        private int timeout = 500;

        public FWlicense(UID_Sync uID_Sync) { this.uID_Sync = uID_Sync; }

        public FWlicense() { uID_Sync = new UID_Sync(); }

        public ErrorCode WriteFWlicense(CommTarget target)
        {
            HW_UID_read_Receive rx_cmd = uID_Sync.HW_UID_read(target, timeout);
            if (rx_cmd.Error != ErrorCode.ERR_OK) { return rx_cmd.Error; }

            UID_flash_write_Send tx_cmd = new UID_flash_write_Send();
            tx_cmd.UID = rx_cmd.UID;

            return uID_Sync.UID_flash_write(target, tx_cmd, timeout).Error;
        }

        public ErrorCode CheckFWlicense(CommTarget target)
        {
            HW_UID_read_Receive hw_cmd = uID_Sync.HW_UID_read(target, timeout);
            if (hw_cmd.Error != ErrorCode.ERR_OK) { return hw_cmd.Error; }

            UID_flash_read_Receive fl_cmd = uID_Sync.UID_flash_read(target, timeout);
            if (fl_cmd.Error != ErrorCode.ERR_OK) { return fl_cmd.Error; }

            // Reached only when both reads succeeded, so a mismatch gives ErrDataNotValid rather
            // than a read error.
            if (hw_cmd.UID != fl_cmd.UID) { return ErrorCode.ErrDataNotValid; }

            return ErrorCode.ERR_OK;
        }

        public ErrorCode DeleteFWlicense(CommTarget target)
        {
            string UID_wrong = ""; 
            // Builds 32 characters of 0xFF. Afterwards CheckFWlicense returns ErrDataNotValid
            // unless the hardware UID is exactly this string.
            for(int i = 0; i < 32; i++) { UID_wrong += (char)0xFF; }

            UID_flash_write_Send tx_cmd = new UID_flash_write_Send();
            tx_cmd.UID = UID_wrong;

            return uID_Sync.UID_flash_write(target, tx_cmd, timeout).Error;
        }

    }
}
