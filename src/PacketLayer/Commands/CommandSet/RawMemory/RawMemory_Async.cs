/*
 * Sends raw-memory commands without returning a reply. Each public method builds a generic async
 * sender for one CommandCodes.RawMemory value cast to uint. It passes that sender the target,
 * request object, timeout and the caller's callback, then hands the returned receive object to the
 * base class through AddAsyncPacketToPool. The class keeps no state of its own, so one instance
 * can issue any number of these calls. A reply reaches the caller only through the OnReceived
 * delegate, never as a return value. FPGA_state and ReadMemoryAreas take no request from the
 * caller and send a default-constructed request object instead.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
    /// <summary>
    /// AddAsyncPacketToPool comes from Async_API_Base. Every method here passes its receive object
    /// to it, and this class keeps no other reference to that object once the method returns.
    /// </summary>
    public class RawMemory_Async : Async_API_Base
    {
        /// <summary>
        /// Nothing to set up, because every sender and receive object is created inside the method
        /// that uses it.
        /// </summary>
        public RawMemory_Async()
        {
        }

        /// <summary>
        /// Every method below follows this pattern: pick the command id, call SendAsync to get a
        /// receive object typed to the expected reply, and pool that object. The method returns
        /// void, so the reply is available only via OnReceived.
        /// </summary>
        public void AppConfirm(CommTarget commTarget, AppConfirm_Send param, int timeout, CommandGeneric_AsyncReceive<AppConfirm_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<AppConfirm_Send, AppConfirm_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<AppConfirm_Send, AppConfirm_Receive>(commandId: (uint)CommandCodes.RawMemory.AppConfirm);
            CommandGeneric_AsyncReceive<AppConfirm_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            // Pooling happens after SendAsync has been called, so the request is already handed
            // off before the receive object is registered.
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// The id sent is CommandCodes.RawMemory.FPGAstartStop, not a code named after run. The
        /// param object is forwarded unchanged.
        /// </summary>
        public void FPGA_run(CommTarget commTarget, FPGA_run_Send param, int timeout, CommandGeneric_AsyncReceive<FPGA_run_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<FPGA_run_Send, FPGA_run_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<FPGA_run_Send, FPGA_run_Receive>(commandId: (uint)CommandCodes.RawMemory.FPGAstartStop);
            CommandGeneric_AsyncReceive<FPGA_run_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// No checks are made on param or timeout before they are passed to SendAsync with the
        /// EraseFPGAflash code.
        /// </summary>
        public void FPGA_FLASH_erase(CommTarget commTarget, FPGA_FLASH_erase_Send param, int timeout, CommandGeneric_AsyncReceive<FPGA_FLASH_erase_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<FPGA_FLASH_erase_Send, FPGA_FLASH_erase_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<FPGA_FLASH_erase_Send, FPGA_FLASH_erase_Receive>(commandId: (uint)CommandCodes.RawMemory.EraseFPGAflash);
            CommandGeneric_AsyncReceive<FPGA_FLASH_erase_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Nothing here waits for an earlier erase to reply, so ordering erase before write is up
        /// to the caller. For example, the caller can issue the write from inside the erase
        /// callback.
        /// </summary>
        public void FPGA_FLASH_write(CommTarget commTarget, FPGA_FLASH_write_Send param, int timeout, CommandGeneric_AsyncReceive<FPGA_FLASH_write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<FPGA_FLASH_write_Send, FPGA_FLASH_write_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<FPGA_FLASH_write_Send, FPGA_FLASH_write_Receive>(commandId: (uint)CommandCodes.RawMemory.WriteFPGAflash);
            CommandGeneric_AsyncReceive<FPGA_FLASH_write_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// The read data comes back as a FPGA_FLASH_read_Receive inside OnReceived. This method
        /// itself has returned by then or is returning without it.
        /// </summary>
        public void FPGA_FLASH_read(CommTarget commTarget, FPGA_FLASH_read_Send param, int timeout, CommandGeneric_AsyncReceive<FPGA_FLASH_read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<FPGA_FLASH_read_Send, FPGA_FLASH_read_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<FPGA_FLASH_read_Send, FPGA_FLASH_read_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadFPGAflash);
            CommandGeneric_AsyncReceive<FPGA_FLASH_read_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// There is no param argument, so a new default FPGA_state_Send is built for each call and
        /// sent with the FPGAstate code.
        /// </summary>
        public void FPGA_state(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<FPGA_state_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<FPGA_state_Send, FPGA_state_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<FPGA_state_Send, FPGA_state_Receive>(commandId: (uint)CommandCodes.RawMemory.FPGAstate);
            CommandGeneric_AsyncReceive<FPGA_state_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, new FPGA_state_Send(), timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// External slow flash has its own write, erase and read codes, separate from the FPGA and
        /// MCU flash codes. Its distinct request and reply types make the compiler tie each
        /// callback to the matching reply type.
        /// </summary>
        public void ExtSlowFLASH_write(CommTarget commTarget, ExtSlowFLASH_write_Send param, int timeout, CommandGeneric_AsyncReceive<ExtSlowFLASH_write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ExtSlowFLASH_write_Send, ExtSlowFLASH_write_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<ExtSlowFLASH_write_Send, ExtSlowFLASH_write_Receive>(commandId: (uint)CommandCodes.RawMemory.WriteExternalSlowFlash);
            CommandGeneric_AsyncReceive<ExtSlowFLASH_write_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Uses EraseExternalSlowFlash. As with the write, completion is reported only through
        /// OnReceived.
        /// </summary>
        public void ExtSlowFLASH_erase(CommTarget commTarget, ExtSlowFLASH_erase_Send param, int timeout, CommandGeneric_AsyncReceive<ExtSlowFLASH_erase_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ExtSlowFLASH_erase_Send, ExtSlowFLASH_erase_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<ExtSlowFLASH_erase_Send, ExtSlowFLASH_erase_Receive>(commandId: (uint)CommandCodes.RawMemory.EraseExternalSlowFlash);
            CommandGeneric_AsyncReceive<ExtSlowFLASH_erase_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Uses ReadExternalSlowFlash. The read data arrives in the ExtSlowFLASH_read_Receive given
        /// to the callback.
        /// </summary>
        public void ExtSlowFLASH_read(CommTarget commTarget, ExtSlowFLASH_read_Send param, int timeout, CommandGeneric_AsyncReceive<ExtSlowFLASH_read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ExtSlowFLASH_read_Send, ExtSlowFLASH_read_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<ExtSlowFLASH_read_Send, ExtSlowFLASH_read_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadExternalSlowFlash);
            CommandGeneric_AsyncReceive<ExtSlowFLASH_read_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Uses WriteMCUflash. Any erase-before-write sequencing must be arranged by the caller, as
        /// with the other flash areas.
        /// </summary>
        public void MCU_FLASH_write(CommTarget commTarget, MCU_FLASH_write_Send param, int timeout, CommandGeneric_AsyncReceive<MCU_FLASH_write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<MCU_FLASH_write_Send, MCU_FLASH_write_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<MCU_FLASH_write_Send, MCU_FLASH_write_Receive>(commandId: (uint)CommandCodes.RawMemory.WriteMCUflash);
            CommandGeneric_AsyncReceive<MCU_FLASH_write_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Uses EraseMCUflash. The call is independent of any write or read issued before or after
        /// it.
        /// </summary>
        public void MCU_FLASH_erase(CommTarget commTarget, MCU_FLASH_erase_Send param, int timeout, CommandGeneric_AsyncReceive<MCU_FLASH_erase_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<MCU_FLASH_erase_Send, MCU_FLASH_erase_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<MCU_FLASH_erase_Send, MCU_FLASH_erase_Receive>(commandId: (uint)CommandCodes.RawMemory.EraseMCUflash);
            CommandGeneric_AsyncReceive<MCU_FLASH_erase_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Uses the AppRun code and shares no state with the flash methods around it.
        /// </summary>
        public void AppRun(CommTarget commTarget, AppRun_Send param, int timeout, CommandGeneric_AsyncReceive<AppRun_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<AppRun_Send, AppRun_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<AppRun_Send, AppRun_Receive>(commandId: (uint)CommandCodes.RawMemory.AppRun);
            CommandGeneric_AsyncReceive<AppRun_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Uses ReadMCUflash. The data comes back in the MCU_FLASH_read_Receive passed to
        /// OnReceived.
        /// </summary>
        public void MCU_FLASH_read(CommTarget commTarget, MCU_FLASH_read_Send param, int timeout, CommandGeneric_AsyncReceive<MCU_FLASH_read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<MCU_FLASH_read_Send, MCU_FLASH_read_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<MCU_FLASH_read_Send, MCU_FLASH_read_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadMCUflash);
            CommandGeneric_AsyncReceive<MCU_FLASH_read_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, param, timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }

        /// <summary>
        /// Like FPGA_state, this sends a default-constructed MemoryAreas_Send. The caller supplies
        /// only the target, timeout and callback.
        /// </summary>
        public void ReadMemoryAreas(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<MemoryAreas_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<MemoryAreas_Send, MemoryAreas_Receive> genericAsyncSend = new CommandGeneric_AsyncSend<MemoryAreas_Send, MemoryAreas_Receive>(commandId: (uint)CommandCodes.RawMemory.ReadMemoryAreas);
            CommandGeneric_AsyncReceive<MemoryAreas_Receive> cmdAsyncReceive = genericAsyncSend.SendAsync(commTarget, new MemoryAreas_Send(), timeout, OnReceived);
            this.AddAsyncPacketToPool(cmdAsyncReceive);
        }
    }
}
