/*
 * Sends the same fourteen raw-memory commands as RawMemory_Async, using the same
 * CommandCodes.RawMemory ids, but hands each reply back as the return value. Each method builds a
 * CommandGeneric_Sync for one id and returns whatever SendSync yields for the target, request and
 * timeout. There is no base class, no pool and no callback. FPGA_state and ReadMemoryAreas again
 * supply default-constructed request objects.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
    /// <summary>
    /// Holds no fields, so nothing carries over between calls, and a fresh CommandGeneric_Sync is
    /// created for every request.
    /// </summary>
    public class RawMemory_Sync
    {
        /// <summary>
        /// Returns SendSync's result unchanged. Whatever a timeout or a failed exchange produces is
        /// decided inside SendSync, not here.
        /// </summary>
        public AppConfirm_Receive AppConfirm(CommTarget commTarget, AppConfirm_Send param, int timeout)
        {
            CommandGeneric_Sync<AppConfirm_Send, AppConfirm_Receive> genericSyncSend = new CommandGeneric_Sync<AppConfirm_Send, AppConfirm_Receive>(commandId: (uint)CommandCodes.RawMemory.AppConfirm);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Sends with the FPGAstartStop code, the same id the async FPGA_run uses, and forwards
        /// param unchanged.
        /// </summary>
        public FPGA_run_Receive FPGA_run(CommTarget commTarget, FPGA_run_Send param, int timeout)
        {
            CommandGeneric_Sync<FPGA_run_Send, FPGA_run_Receive> genericSyncSend = new CommandGeneric_Sync<FPGA_run_Send, FPGA_run_Receive>(commandId: (uint)CommandCodes.RawMemory.FPGAstartStop);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Performs no checks on param or timeout before calling SendSync with EraseFPGAflash.
        /// </summary>
        public FPGA_FLASH_erase_Receive FPGA_FLASH_erase(CommTarget commTarget, FPGA_FLASH_erase_Send param, int timeout)
        {
            CommandGeneric_Sync<FPGA_FLASH_erase_Send, FPGA_FLASH_erase_Receive> genericSyncSend = new CommandGeneric_Sync<FPGA_FLASH_erase_Send, FPGA_FLASH_erase_Receive>(commandId: (uint)CommandCodes.RawMemory.EraseFPGAflash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Each call returns only after SendSync has returned. Calling FPGA_FLASH_erase and then
        /// this method from one thread therefore issues them in that order.
        /// </summary>
        public FPGA_FLASH_write_Receive FPGA_FLASH_write(CommTarget commTarget, FPGA_FLASH_write_Send param, int timeout)
        {
            CommandGeneric_Sync<FPGA_FLASH_write_Send, FPGA_FLASH_write_Receive> genericSyncSend = new CommandGeneric_Sync<FPGA_FLASH_write_Send, FPGA_FLASH_write_Receive>(commandId: (uint)CommandCodes.RawMemory.WriteFPGAflash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// The read result is the returned FPGA_FLASH_read_Receive itself.
        /// </summary>
        public FPGA_FLASH_read_Receive FPGA_FLASH_read(CommTarget commTarget, FPGA_FLASH_read_Send param, int timeout)
        {
            CommandGeneric_Sync<FPGA_FLASH_read_Send, FPGA_FLASH_read_Receive> genericSyncSend = new CommandGeneric_Sync<FPGA_FLASH_read_Send, FPGA_FLASH_read_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadFPGAflash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// No request argument: a new FPGA_state_Send built with its default constructor is sent on
        /// each call.
        /// </summary>
        public FPGA_state_Receive FPGA_state(CommTarget commTarget, int timeout)
        {
            CommandGeneric_Sync<FPGA_state_Send, FPGA_state_Receive> genericSyncSend = new CommandGeneric_Sync<FPGA_state_Send, FPGA_state_Receive>(commandId: (uint)CommandCodes.RawMemory.FPGAstate);
            return genericSyncSend.SendSync(commTarget, new FPGA_state_Send(), timeout);
        }

        /// <summary>
        /// External slow flash write, erase and read use their own codes, matching the three async
        /// counterparts one for one.
        /// </summary>
        public ExtSlowFLASH_write_Receive ExtSlowFLASH_write(CommTarget commTarget, ExtSlowFLASH_write_Send param, int timeout)
        {
            CommandGeneric_Sync<ExtSlowFLASH_write_Send, ExtSlowFLASH_write_Receive> genericSyncSend = new CommandGeneric_Sync<ExtSlowFLASH_write_Send, ExtSlowFLASH_write_Receive>(commandId: (uint)CommandCodes.RawMemory.WriteExternalSlowFlash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Uses EraseExternalSlowFlash and returns its reply directly.
        /// </summary>
        public ExtSlowFLASH_erase_Receive ExtSlowFLASH_erase(CommTarget commTarget, ExtSlowFLASH_erase_Send param, int timeout)
        {
            CommandGeneric_Sync<ExtSlowFLASH_erase_Send, ExtSlowFLASH_erase_Receive> genericSyncSend = new CommandGeneric_Sync<ExtSlowFLASH_erase_Send, ExtSlowFLASH_erase_Receive>(commandId: (uint)CommandCodes.RawMemory.EraseExternalSlowFlash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Uses ReadExternalSlowFlash. The returned object carries whatever the reply held.
        /// </summary>
        public ExtSlowFLASH_read_Receive ExtSlowFLASH_read(CommTarget commTarget, ExtSlowFLASH_read_Send param, int timeout)
        {
            CommandGeneric_Sync<ExtSlowFLASH_read_Send, ExtSlowFLASH_read_Receive> genericSyncSend = new CommandGeneric_Sync<ExtSlowFLASH_read_Send, ExtSlowFLASH_read_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadExternalSlowFlash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Uses WriteMCUflash. Erase-before-write ordering is the caller's to arrange by calling
        /// MCU_FLASH_erase first.
        /// </summary>
        public MCU_FLASH_write_Receive MCU_FLASH_write(CommTarget commTarget, MCU_FLASH_write_Send param, int timeout)
        {
            CommandGeneric_Sync<MCU_FLASH_write_Send, MCU_FLASH_write_Receive> genericSyncSend = new CommandGeneric_Sync<MCU_FLASH_write_Send, MCU_FLASH_write_Receive>(commandId: (uint)CommandCodes.RawMemory.WriteMCUflash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Uses EraseMCUflash and returns its reply directly.
        /// </summary>
        public MCU_FLASH_erase_Receive MCU_FLASH_erase(CommTarget commTarget, MCU_FLASH_erase_Send param, int timeout)
        {
            CommandGeneric_Sync<MCU_FLASH_erase_Send, MCU_FLASH_erase_Receive> genericSyncSend = new CommandGeneric_Sync<MCU_FLASH_erase_Send, MCU_FLASH_erase_Receive>(commandId: (uint)CommandCodes.RawMemory.EraseMCUflash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Uses the AppRun code and is independent of the flash methods around it.
        /// </summary>
        public AppRun_Receive AppRun(CommTarget commTarget, AppRun_Send param, int timeout)
        {
            CommandGeneric_Sync<AppRun_Send, AppRun_Receive> genericSyncSend = new CommandGeneric_Sync<AppRun_Send, AppRun_Receive>(commandId: (uint)CommandCodes.RawMemory.AppRun);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Uses ReadMCUflash and returns the MCU_FLASH_read_Receive produced by SendSync.
        /// </summary>
        public MCU_FLASH_read_Receive MCU_FLASH_read(CommTarget commTarget, MCU_FLASH_read_Send param, int timeout)
        {
            CommandGeneric_Sync<MCU_FLASH_read_Send, MCU_FLASH_read_Receive> genericSyncSend = new CommandGeneric_Sync<MCU_FLASH_read_Send, MCU_FLASH_read_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadMCUflash);
            return genericSyncSend.SendSync(commTarget, param, timeout);
        }

        /// <summary>
        /// Like FPGA_state, this sends a default-constructed MemoryAreas_Send and needs only the
        /// target and timeout.
        /// </summary>
        public MemoryAreas_Receive ReadMemoryAreas(CommTarget commTarget, int timeout)
        {
            CommandGeneric_Sync<MemoryAreas_Send, MemoryAreas_Receive> genericSyncSend = new CommandGeneric_Sync<MemoryAreas_Send, MemoryAreas_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadMemoryAreas);
            return genericSyncSend.SendSync(commTarget, new MemoryAreas_Send(), timeout);
        }
    }
}
