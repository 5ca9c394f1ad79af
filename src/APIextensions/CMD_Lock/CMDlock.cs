/*
 * Locks and unlocks the command set of a communication target through a SystemIndependent_Sync
 * instance, returning only the ErrorCode of each response. Locking is a single request. Unlocking
 * first reads the device descriptor, then copies its command-set revision and protocol identifier
 * into the unlock packet. A failed descriptor read stops the unlock and returns that read's error.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.MultiDeviceControl;
using CommunicationLibrary.Communication.PacketLayer;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;

namespace CommunicationLibrary.Communication.APIextensions.CMD_Lock
{
    public class CMDlock
    {
        private SystemIndependent_Sync systemIndependent_Sync;

        /// <summary>
        /// Passed unchanged as the timeout of every request this class makes, so every lock,
        /// descriptor read and unlock shares one fixed value per instance.
        /// </summary>
        private int CommunicationTimeout = 500;

        public CMDlock(SystemIndependent_Sync systemIndependent_Sync)
        {
            this.systemIndependent_Sync = systemIndependent_Sync;
        }

        public CMDlock()
        {
            this.systemIndependent_Sync = new SystemIndependent_Sync();
        }

        public ErrorCode LockCommands(CommTarget target)
        {
            return systemIndependent_Sync.CMDsetLock(target, CommunicationTimeout).Error;
        }

        public ErrorCode UnlockCommands(CommTarget target)
        {
            // The descriptor must be read first because the unlock packet is filled from its
            // fields; any result other than ERR_OK is returned before an unlock is sent.
            var devDescResp = systemIndependent_Sync.ReadDeviceDescriptor(target, CommunicationTimeout);
            if (devDescResp.Error != ErrorCode.ERR_OK)
                return devDescResp.Error;

            var sendPacket = new CMDsetUnlock_Send();
            sendPacket.CMDsetRevision = devDescResp.CommandSetRevision;
            sendPacket.ProtocolIdentifier = devDescResp.CommunicationProtocolIdentificator;

            return systemIndependent_Sync.CMDsetUnlock(target, sendPacket, CommunicationTimeout).Error;
        }
    }
}
