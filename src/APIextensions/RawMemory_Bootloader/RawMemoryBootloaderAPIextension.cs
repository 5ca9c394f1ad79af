using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory;
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader
{
    /// <summary>
    /// Raw memory API extension
    /// </summary>
    public class RawMemoryBootloaderAPIextension : RawMemoryAPIextension
    {
        /// <summary>
        /// Constructor, keeps the rawMemory_Sync, but all other constructor members set to standard values
        /// </summary>
        /// <param name="rawMemory_Sync"></param>
        public RawMemoryBootloaderAPIextension(RawMemory_Sync rawMemory_Sync) : base(rawMemory_Sync) { }
        /// <summary>
        /// All constructor members set to standard values
        /// </summary>
        public RawMemoryBootloaderAPIextension() { }

        /// <summary>
        /// Starts the device's application
        /// </summary>
        /// <param name="target">Target where message is sent</param>
        /// <param name="memoryArea">struct that defines the memory area containing the application</param>
        public ErrorCode StartApplication(CommTarget target,MemoryAreaStruct memoryArea)
        {
            // Only executable code areas can be started; any other area type returns
            // ErrInternalFailed without sending anything to the device.
            if(memoryArea.AreaType != AreaTypeT.ExecutableCode && memoryArea.AreaType != AreaTypeT.ExtSlowFlashCode)
            {
                return ErrorCode.ErrInternalFailed;
            }
            AppRun_Send card = new AppRun_Send();
            card.AreaIndex = memoryArea.AreaIndex;
            // The device error is passed back unchanged, so ERR_OK here means only that the device
            // accepted the start request.
            return rawMemory_Sync.AppRun(target, card, CommunicationTimeout).Error;
        }
        /// <summary>
        /// Starts or stops the FPGA 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="run"></param>
        public ErrorCode RunFpga(CommTarget target, bool run)
        {
            FPGA_run_Send card = new FPGA_run_Send();
            // The bool maps straight onto the two FPGArunData states, so there is no way to send
            // any other state through this method.
            if (run)
            {
                card.State = FPGArunData.Start;
            }
            else
            {
                card.State = FPGArunData.Stop;
            }
            return rawMemory_Sync.FPGA_run(target, card, CommunicationTimeout).Error;
        }
        /// <summary>
        /// Gets the state of the FPGA
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public FPGA_state_Receive FpgAstate(CommTarget target)
        {
            // The whole reply is returned, so callers must check its Error field before trusting
            // the reported state.
            return rawMemory_Sync.FPGA_state(target, CommunicationTimeout);
        }
    }
}
