/*
 * Programs, reads, erases and verifies flash areas on a target through one shared RawMemory_Sync
 * channel. Each public method picks the command family (MCU flash, FPGA flash or external slow
 * flash) from the memory area's type and splits the transfer into blocks. Each block goes to the
 * area start plus the caller's offset plus the bytes done so far. Progress advances only when a
 * block succeeds, and the operation gives up after a run of consecutive failures. UpdateFlash
 * chains erase, write, read-back, byte comparison and, for code areas, an application confirm.
 * Progress and messages are reported through the OnUpdatingStatusChanged event.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory;
using System.Diagnostics;
using System;
using System.Linq;

namespace CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader
{
    /// <summary>
    /// Wraps a RawMemory_Sync command channel with chunked, retrying flash operations. Counters,
    /// timers and buffers are local to each method. The timeouts, the retry limit and the event
    /// subscribers are shared by every call on the instance.
    /// </summary>
    public class RawMemoryAPIextension
    {



        #region packet size defines
        /// <summary>
        /// Block size in bytes for Data, ExecutableCode and FPGAconfiguration areas, used when the
        /// area is not a MemoryAreaStructExtended carrying its own TransferBlockSize.
        /// </summary>
        protected const uint BigPacketSize = 2048;
        /// <summary>
        /// Block size for ExtSlowFlashCode and ExtSlowFlashData areas. ReadFlash and VerifyFlash
        /// also fall back to it for any other area type, whereas the write paths use zero for
        /// unknown types.
        /// </summary>
        protected const uint SmallPacketSize = 64;
        #endregion packet size defines

        /// <summary>
        /// Command channel used for every request; set once by a constructor and shared by all
        /// operations of this instance.
        /// </summary>
        protected RawMemory_Sync rawMemory_Sync;

        /// <summary>
        /// Initialized with an empty delegate so the methods can raise it without a null check even
        /// when nobody has subscribed. Handlers run synchronously between blocks, so a slow handler
        /// delays the transfer.
        /// </summary>
        public event DlgUpdatingStatusChanged OnUpdatingStatusChanged = delegate { };

        /// <summary>
        /// Number of consecutive failed block transfers tolerated before an operation aborts. Each
        /// success resets the count, so four failures, a success, then four more failures still
        /// completes.
        /// </summary>
        protected int _maxEnabledErrors = 5;

        /// <summary>
        /// Timeout handed to every RawMemory_Sync request except the external slow flash erase.
        /// </summary>
        protected int CommunicationTimeout = 1000; // 1 second

        /// <summary>
        /// Erase timeout for ExtSlowFlashCode and ExtSlowFlashData areas in EraseFlash and
        /// UpdateFlash, used in place of CommunicationTimeout. It is public, so callers may change
        /// it before an erase.
        /// </summary>
        public int ExtSlowFlashEraseTimeout = 10000;

        /// <summary>
        /// Uses a caller-supplied channel, so one RawMemory_Sync can serve several extensions.
        /// </summary>
        public RawMemoryAPIextension(RawMemory_Sync rawMemory_Sync) {
            this.rawMemory_Sync = rawMemory_Sync;
        }

        /// <summary>
        /// Creates a private RawMemory_Sync when no channel is supplied.
        /// </summary>
        public RawMemoryAPIextension()
        {
            rawMemory_Sync = new RawMemory_Sync();
        }

        /// <summary>
        /// Returns the target's memory area reply as received, with the standard timeout, no retry
        /// and no progress events.
        /// </summary>
        public MemoryAreas_Receive ReadMemoryAreas(CommTarget target)
        {
            return rawMemory_Sync.ReadMemoryAreas(target, CommunicationTimeout);
        }

        /// <summary>
        /// Writes binaryFileData into memoryArea starting offsetAddress bytes past the area start,
        /// without erasing first; UpdateFlash is the variant that erases. Returns ERR_OK, ErrSize,
        /// ErrInternalFailed, or the code of the last failed block once the retry limit is reached.
        /// </summary>
        public ErrorCode WriteFlash(CommTarget target, MemoryAreaStruct memoryArea, byte[] binaryFileData, uint offsetAddress = 0)
        {
            int errorCount = 0;
            uint dataWritenCount = 0;
            ErrorCode errorCode;
            // Holds the last successful percentage, so error messages report the progress reached
            // so far.
            int percent = 0;
            RawMemoryAPIextension_data eventParameters;
            Stopwatch timer = Stopwatch.StartNew();

            // The sum is computed as long, so the comparison cannot wrap. Example: AreaSize 1000,
            // offset 900 and 300 bytes give 1200 > 1000. Only the external slow flash types
            // continue, after cropping; every other type returns ErrSize.
            if ((offsetAddress + binaryFileData.Length) > memoryArea.AreaSize) // if validity data is outside of area dataSize - copy only data in area size
            { // if not - return error

                // Only external slow flash areas accept oversized input, and they are cropped
                // instead of rejected.
                if (memoryArea.AreaType == AreaTypeT.ExtSlowFlashCode || memoryArea.AreaType == AreaTypeT.ExtSlowFlashData) // if it is MAX26 for [trims, user fw] then discard data outside of memory area otherwise calling method == wrong area type
                {
                    eventParameters = new RawMemoryAPIextension_data(0, "Data outside of memory area will be discarded.");

                    OnUpdatingStatusChanged(eventParameters);

                    try
                    {
                        // Keeps the first AreaSize - offsetAddress bytes, which is 100 bytes in
                        // the example above. An exception thrown by GetRange is caught below and
                        // reported as ErrInternalFailed.
                        binaryFileData = binaryFileData.ToList().GetRange(0, (int)(memoryArea.AreaSize - offsetAddress)).ToArray(); // crop data outside memory area size-offsetAddress
                    }
                    catch
                    {
                        timer.Stop();
                        return ErrorCode.ErrInternalFailed;
                    }

                    // This happens, for example, when offsetAddress equals AreaSize: nothing fits,
                    // so the method reports success without sending a command.
                    if(binaryFileData.Length == 0)// all data were discarded, there is nothing to program
                    {
                        timer.Stop();
                        return ErrorCode.ERR_OK;
                    }
                }
                else
                {
                    // Any other area type with oversized data is rejected before any traffic.
                    eventParameters = new RawMemoryAPIextension_data(0, "Invalid data size.");
                    OnUpdatingStatusChanged(eventParameters);
                    timer.Stop();
                    return ErrorCode.ErrSize;
                }
            }

            eventParameters = new RawMemoryAPIextension_data(0, "Write flash:");
            OnUpdatingStatusChanged(eventParameters);

            uint maximalPacketSize;

            // A MemoryAreaStructExtended overrides the per-type block size with its own
            // TransferBlockSize.
            if (memoryArea is MemoryAreaStructExtended structExtended) // struct specifies custom size to transfer
            {
                maximalPacketSize = structExtended.TransferBlockSize;
            }
            else // get block size by area type
            {
                switch (memoryArea.AreaType)
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        maximalPacketSize = BigPacketSize;
                        break;
                    case AreaTypeT.FPGAconfiguration:
                        maximalPacketSize = BigPacketSize;
                        break;
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        maximalPacketSize = SmallPacketSize;
                        break;
                    default:
                        // Unknown area types get zero here. The loop then builds empty blocks, the
                        // command switch yields ErrInternalFailed each time, and the method fails
                        // after _maxEnabledErrors attempts.
                        maximalPacketSize = 0;
                        break;
                }
            }

            byte[] sendData;
                                  
            // Each pass sends one block. Example with 5000 bytes and 2048-byte blocks: blocks of
            // 2048, 2048 and 904 bytes at data offsets 0, 2048 and 4096.
            while (dataWritenCount < binaryFileData.Length)
            {
                // A full block is sent while more than one block's worth remains; otherwise the
                // exact remainder is sent.
                if ((binaryFileData.Length - dataWritenCount) > maximalPacketSize)
                {
                    sendData = new byte[maximalPacketSize];
                }
                else
                {
                    sendData = new byte[binaryFileData.Length - dataWritenCount];
                }

                for (int i = 0; i < sendData.Length; i++) // get data
                {
                    sendData[i] = binaryFileData[dataWritenCount + i];
                }

                // The command family follows the area type. Data and ExecutableCode share the MCU
                // command, FPGAconfiguration has its own, and the two external slow flash types
                // share a third.
                switch (memoryArea.AreaType) // select command based on area type
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        {
                            MCU_FLASH_write_Send flash_write_Command = new MCU_FLASH_write_Send();
                            flash_write_Command.AreaIndex = memoryArea.AreaIndex;
                            // Absolute address of this block: with StartAddress 0x1000,
                            // offsetAddress 0x20 and 2048 bytes already written, it is 0x1820.
                            flash_write_Command.StartAddress = memoryArea.StartAddress + offsetAddress + dataWritenCount;
                            flash_write_Command.Data = sendData;
                            errorCode = rawMemory_Sync.MCU_FLASH_write(target, flash_write_Command, CommunicationTimeout).Error;
                            break;
                        }
                    case AreaTypeT.FPGAconfiguration:
                        {
                            FPGA_FLASH_write_Send fpga_Flash_Write_Send = new FPGA_FLASH_write_Send();
                            fpga_Flash_Write_Send.AreaIndex = memoryArea.AreaIndex;
                            fpga_Flash_Write_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataWritenCount;
                            fpga_Flash_Write_Send.Data = sendData;

                            errorCode = rawMemory_Sync.FPGA_FLASH_write(target, fpga_Flash_Write_Send, CommunicationTimeout).Error;
                            break;
                        }
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        {
                            ExtSlowFLASH_write_Send extSlowFlash_Write_Send = new ExtSlowFLASH_write_Send();
                            extSlowFlash_Write_Send.AreaIndex = memoryArea.AreaIndex;
                            extSlowFlash_Write_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataWritenCount;
                            extSlowFlash_Write_Send.Data = sendData;
                            errorCode = rawMemory_Sync.ExtSlowFLASH_write(target, extSlowFlash_Write_Send, CommunicationTimeout).Error;
                            break;
                        }
                    default:
                        {
                            errorCode = ErrorCode.ErrInternalFailed;
                            break;
                        }
                }

                // Progress advances only on success. A failed block is resent unchanged on the
                // next pass because dataWritenCount stays put.
                if (errorCode == ErrorCode.ERR_OK)
                {
                    dataWritenCount += (uint)sendData.Length;

                    errorCount = 0;

                    // Percentage of bytes written, truncated: after the first 2048 of 5000 bytes
                    // it is 40.
                    percent = (int)((float)dataWritenCount / binaryFileData.Length * 100);

                    eventParameters = new RawMemoryAPIextension_data(percent, "Flash write: " + dataWritenCount + " B");
                    OnUpdatingStatusChanged(eventParameters);
                }
                else
                {
                    // Each failure is reported, but only consecutive failures count toward the
                    // limit, since a success resets errorCount.
                    errorCount++;
                    eventParameters = new RawMemoryAPIextension_data(percent, "Flash write error occurred code: " + errorCode);
                    OnUpdatingStatusChanged(eventParameters);

                    if (errorCount >= _maxEnabledErrors)
                    { // break communication

                        eventParameters = new RawMemoryAPIextension_data(percent, "Flash write failed.");
                        OnUpdatingStatusChanged(eventParameters);
                        timer.Stop();
                        // Returns the code of the last failed attempt. How many blocks were
                        // accepted before it is visible only through the progress events.
                        return errorCode;
                    }
                }
            }

            timer.Stop();

            // Elapsed seconds for the whole call, including the size check, since the timer
            // started before validation.
            eventParameters = new RawMemoryAPIextension_data(100, "Done - total time " + timer.ElapsedMilliseconds / 1000f + " s");
            OnUpdatingStatusChanged(eventParameters);

            return ErrorCode.ERR_OK;
        }

        /// <summary>
        /// Reads size bytes starting offset bytes into memoryArea. The out array stays empty on
        /// every failure path and is replaced with the filled buffer only after all blocks have
        /// arrived.
        /// </summary>
        public ErrorCode ReadFlash(CommTarget target, MemoryAreaStruct memoryArea, uint offset, uint size, out byte[] readDataFromFlash)
        {
            readDataFromFlash = new byte[] { };
            int errorCount = 0;
            uint pos = 0;
            RawMemoryAPIextension_data eventParameters;

            // Ranges ending past the area are rejected before the timer starts or any command is
            // sent; unlike WriteFlash, nothing is cropped. Example: AreaSize 1000, offset 900 and
            // size 200 give ErrInvalidParameter.
            if ((offset + size) > memoryArea.AreaSize)
            {
                eventParameters = new RawMemoryAPIextension_data(100, "Invalid read parameters - reading outside memory area.");
                OnUpdatingStatusChanged(eventParameters);

                return ErrorCode.ErrInvalidParameter;
            }

            int percent = 0;

            Stopwatch timer = Stopwatch.StartNew();

            // Buffer for the whole result, filled block by block at index pos.
            byte[] readData = new byte[size];

            uint maximalPacketSize;

            if (memoryArea is MemoryAreaStructExtended structExtended) // struct specifies custom size to transfer
            {
                maximalPacketSize = structExtended.TransferBlockSize;
            }
            else // get block size by area type
            {
                // Without an extended struct, these three types use big blocks, and every other
                // type, known or not, uses small blocks.
                if (memoryArea.AreaType == AreaTypeT.Data || memoryArea.AreaType == AreaTypeT.ExecutableCode || memoryArea.AreaType == AreaTypeT.FPGAconfiguration)
                {
                    maximalPacketSize = BigPacketSize;
                }
                else
                {
                    maximalPacketSize = SmallPacketSize;
                }
            }

            // pos counts bytes actually returned, not bytes requested, so a short reply leads to a
            // further request for the rest.
            while (pos < readData.Length)
            {
                long recvSize;
                if ((readData.Length - pos) > maximalPacketSize)
                {
                    recvSize = maximalPacketSize;
                }
                else
                {
                    recvSize = readData.Length - pos;
                }

                byte[] datas = new byte[] { };
                // Same absolute addressing as the write path: area start plus caller offset plus
                // bytes received so far.
                uint startAddress = memoryArea.StartAddress + offset + pos;

                ErrorCode errorCode;
                switch (memoryArea.AreaType)
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        {
                            MCU_FLASH_read_Send flash_read_Send = new MCU_FLASH_read_Send();
                            flash_read_Send.StartAddress = startAddress;
                            // MCU and FPGA read requests carry only the address and size; the
                            // external slow flash request below also carries the area index.
                            flash_read_Send.Size = (uint)recvSize;
                            MCU_FLASH_read_Receive receive = rawMemory_Sync.MCU_FLASH_read(target, flash_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;

                            break;
                        }
                    case AreaTypeT.FPGAconfiguration:
                        {
                            FPGA_FLASH_read_Send fpga_read_Send = new FPGA_FLASH_read_Send();
                            fpga_read_Send.StartAddress = startAddress;
                            fpga_read_Send.Size = (uint)recvSize;
                            FPGA_FLASH_read_Receive receive = rawMemory_Sync.FPGA_FLASH_read(target, fpga_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        {
                            ExtSlowFLASH_read_Send extSlowFlash_read_Send = new ExtSlowFLASH_read_Send();
                            extSlowFlash_read_Send.AreaIndex = memoryArea.AreaIndex;
                            extSlowFlash_read_Send.StartAddress = startAddress;
                            extSlowFlash_read_Send.Size = (uint)recvSize;
                            ExtSlowFLASH_read_Receive receive = rawMemory_Sync.ExtSlowFLASH_read(target, extSlowFlash_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    // Unknown types fail every attempt, so the loop ends through the retry limit.
                    default:
                        {
                            errorCode = ErrorCode.ErrInternalFailed;
                            break;
                        }
                }


                if (errorCode == ErrorCode.ERR_OK)
                {
                    for (int i = 0; i < datas.Length; i++)
                    {
                        // Copies the reply into the buffer at the current position.
                        readData[pos + i] = datas[i];
                    }

                    pos += (uint)datas.Length;

                    errorCount = 0;

                    // Scaled to 97, so the block phase stays below the final 100 sent after the
                    // loop. For example, 1024 of 4096 bytes gives 24.
                    percent = (int)((float)pos / size * 97);

                    eventParameters = new RawMemoryAPIextension_data(percent, "Flash read: " + pos + " B");
                    OnUpdatingStatusChanged(eventParameters);
                }
                else
                {
                    // Read failures emit no event per attempt; only the final failure is reported
                    // once the limit is hit.
                    errorCount++;
                    if (errorCount >= _maxEnabledErrors)
                    { // break communication load
                        eventParameters = new RawMemoryAPIextension_data(percent, "Flash reading failed");
                        OnUpdatingStatusChanged(eventParameters);
                        timer.Stop();

                        // Discards partial data, so the caller never receives a half-filled
                        // buffer.
                        readDataFromFlash = new byte[] { };
                        return errorCode;
                    }
                }
            }

            readDataFromFlash = readData;

            // The timing message is sent only when every block succeeded.
            eventParameters = new RawMemoryAPIextension_data(100, "Done - total time " + timer.ElapsedMilliseconds / 1000f + " s");
            OnUpdatingStatusChanged(eventParameters);

            timer.Stop();

            return ErrorCode.ERR_OK;
        }

        /// <summary>
        /// Erases the area selected by AreaIndex with a single command and no retry. Area types not
        /// matched below leave errorCode at its initial ErrInternalFailed, so they report failure
        /// without sending anything.
        /// </summary>
        public ErrorCode EraseFlash(CommTarget target, MemoryAreaStruct memoryArea)
        {
            Stopwatch timer = Stopwatch.StartNew();

            RawMemoryAPIextension_data eventParameters;

            ErrorCode errorCode = ErrorCode.ErrInternalFailed;

            switch (memoryArea.AreaType)
            {
                case AreaTypeT.Data:
                case AreaTypeT.ExecutableCode:
                    {
                        MCU_FLASH_erase_Send mcu_Flash_Erase_Send = new MCU_FLASH_erase_Send();
                        mcu_Flash_Erase_Send.AreaIndex = memoryArea.AreaIndex;
                        errorCode = rawMemory_Sync.MCU_FLASH_erase(target, mcu_Flash_Erase_Send, CommunicationTimeout).Error;
                        break;
                    }
                case AreaTypeT.FPGAconfiguration:
                    {
                        FPGA_FLASH_erase_Send fpga_Erase_Send = new FPGA_FLASH_erase_Send();
                        fpga_Erase_Send.AreaIndex = memoryArea.AreaIndex;
                        errorCode = rawMemory_Sync.FPGA_FLASH_erase(target, fpga_Erase_Send, CommunicationTimeout).Error;
                        break;
                    }
                case AreaTypeT.ExtSlowFlashCode:
                case AreaTypeT.ExtSlowFlashData:
                    {
                        ExtSlowFLASH_erase_Send extSlowFlash_Erase_Send = new ExtSlowFLASH_erase_Send();
                        extSlowFlash_Erase_Send.AreaIndex = memoryArea.AreaIndex;

                        // External slow flash erase uses the separate ExtSlowFlashEraseTimeout
                        // instead of CommunicationTimeout.
                        errorCode = rawMemory_Sync.ExtSlowFLASH_erase(target, extSlowFlash_Erase_Send, ExtSlowFlashEraseTimeout).Error;
                        break;
                    }

            }

            // Both outcomes report 100 percent, so callers must check the returned code or the
            // message text to tell success from failure.
            if (errorCode == ErrorCode.ERR_OK)
            {
                eventParameters = new RawMemoryAPIextension_data(100, "Flash erased.");
                OnUpdatingStatusChanged(eventParameters);
            }
            else
            {
                eventParameters = new RawMemoryAPIextension_data(100, "Flash erasing failed");
                OnUpdatingStatusChanged(eventParameters);
            }

            // The timing message is sent after failures as well.
            eventParameters = new RawMemoryAPIextension_data(100, "Done - total time " + timer.ElapsedMilliseconds / 1000f + " s");
            OnUpdatingStatusChanged(eventParameters);

            timer.Stop();

            return errorCode;
        }

        //calculates update with OK/FAIL - 1st part F,W,[2nd-FAIL]  2nd part R[3rd-FAIL] 3rd part Verify[4th-FAIL or OK]
        public ErrorCode UpdateFlash(CommTarget target, MemoryAreaStruct memoryArea, byte[] binaryFileData, uint offsetAddress = 0)
        {
            // errorCount is shared by the write and read-back phases. The write loop can only
            // finish after a success, so read-back always starts with a count of zero.
            int errorCount = 0;
            uint dataWritenCount = 0;
            uint dataReadCount = 0;
            ErrorCode errorCode;
            int lastPercent = 0;
            RawMemoryAPIextension_data eventParameters;

            Stopwatch timer = Stopwatch.StartNew();

            // Same size rule as WriteFlash: external slow flash areas are cropped, and every other
            // type gets ErrSize.
            if ((offsetAddress + binaryFileData.Length) > memoryArea.AreaSize) // if validity data is outside of area dataSize - copy only data in area size
            { // if not - return error

                if (memoryArea.AreaType == AreaTypeT.ExtSlowFlashCode || memoryArea.AreaType == AreaTypeT.ExtSlowFlashData) // if it is MAX26 for [trims, user fw] then discard data outside of memory area otherwise calling method == wrong area type
                {
                    eventParameters = new RawMemoryAPIextension_data(0, "Data outside of memory area will be discarded.");

                    OnUpdatingStatusChanged(eventParameters);

                    try
                    {
                        // Same cropping as WriteFlash, with an exception mapped to
                        // ErrInternalFailed.
                        binaryFileData = binaryFileData.ToList().GetRange(0, (int)(memoryArea.AreaSize - offsetAddress)).ToArray(); // crop data outside memory area size-offsetAddress
                    }
                    catch
                    {
                        timer.Stop();
                        return ErrorCode.ErrInternalFailed;
                    }

                    if (binaryFileData.Length == 0)// all data were discarded, there is nothing to program
                    {
                        timer.Stop();
                        return ErrorCode.ERR_OK;
                    }
                }
                else
                {
                    eventParameters = new RawMemoryAPIextension_data(0, "Invalid data size.");
                    OnUpdatingStatusChanged(eventParameters);
                    timer.Stop();
                    return ErrorCode.ErrSize;
                }
            }

            eventParameters = new RawMemoryAPIextension_data(0, "Updating flash:");
            OnUpdatingStatusChanged(eventParameters);

            uint maximalPacketSize;

            // Block size is chosen the same way as in WriteFlash, and the same value is reused for
            // the read-back phase.
            if (memoryArea is MemoryAreaStructExtended structExtended) // struct specifies custom size to transfer
            {
                maximalPacketSize = structExtended.TransferBlockSize;
            }
            else // get block size by area type
            {
                switch (memoryArea.AreaType)
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        {
                            maximalPacketSize = BigPacketSize;
                            break;
                        }
                    case AreaTypeT.FPGAconfiguration:
                        {
                            maximalPacketSize = BigPacketSize;
                            break;
                        }
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        {
                            maximalPacketSize = SmallPacketSize;
                            break;
                        }
                    default:
                        {
                            maximalPacketSize = 0;
                            break;
                        }
                }
            }

            // firstly erase
            switch (memoryArea.AreaType)
            {
                // The erase runs before any write. It is a single attempt with no retry, and the
                // external slow flash types again get the longer erase timeout.
                case AreaTypeT.Data:
                case AreaTypeT.ExecutableCode:
                    {
                        MCU_FLASH_erase_Send mcu_Flash_Erase_Send = new MCU_FLASH_erase_Send();
                        mcu_Flash_Erase_Send.AreaIndex = memoryArea.AreaIndex;
                        errorCode = rawMemory_Sync.MCU_FLASH_erase(target, mcu_Flash_Erase_Send, CommunicationTimeout).Error;
                        break;
                    }
                case AreaTypeT.FPGAconfiguration:
                    {
                        FPGA_FLASH_erase_Send fpga_erase_Send = new FPGA_FLASH_erase_Send();
                        fpga_erase_Send.AreaIndex = memoryArea.AreaIndex;
                        errorCode = rawMemory_Sync.FPGA_FLASH_erase(target, fpga_erase_Send, CommunicationTimeout).Error;
                        break;
                    }
                case AreaTypeT.ExtSlowFlashCode:
                case AreaTypeT.ExtSlowFlashData:
                    {
                        ExtSlowFLASH_erase_Send extSlowFlash_erase_Send = new ExtSlowFLASH_erase_Send();
                        extSlowFlash_erase_Send.AreaIndex = memoryArea.AreaIndex;
                        errorCode = rawMemory_Sync.ExtSlowFLASH_erase(target, extSlowFlash_erase_Send, ExtSlowFlashEraseTimeout).Error;
                        break;
                    }
                default:
                    {
                        // Unknown area types end the update here, before any write, through the
                        // error check below.
                        maximalPacketSize = 0;
                        errorCode = ErrorCode.ErrInternalFailed;
                        break;
                    }
            }

            // A failed erase returns at once with progress 1, leaving the area untouched by
            // writes.
            if (errorCode != ErrorCode.ERR_OK) // if flash erasing fails whole update process should fail
            {
                eventParameters = new RawMemoryAPIextension_data(1, "Memory area erasing failed " + errorCode);
                OnUpdatingStatusChanged(eventParameters);
                timer.Stop();
                return errorCode;
            }

            eventParameters = new RawMemoryAPIextension_data(1, "Memory area erased.");
            OnUpdatingStatusChanged(eventParameters);
            
            // secondly write
            while (dataWritenCount < binaryFileData.Length)
            {
                // The write phase mirrors WriteFlash block by block, but its progress is scaled
                // into the 0 to 49 band.
                byte[] dataToSend;

                if ((binaryFileData.Length - dataWritenCount) > maximalPacketSize)
                {
                    dataToSend = new byte[maximalPacketSize];
                }
                else
                {
                    dataToSend = new byte[binaryFileData.Length - dataWritenCount];
                }

                for (int i = 0; i < dataToSend.Length; i++) // get data
                {
                    dataToSend[i] = binaryFileData[dataWritenCount + i];
                }

                switch (memoryArea.AreaType)
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        {
                            MCU_FLASH_write_Send flash_write_Send = new MCU_FLASH_write_Send();
                            flash_write_Send.AreaIndex = memoryArea.AreaIndex;
                            flash_write_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataWritenCount;
                            flash_write_Send.Data = dataToSend;
                            errorCode = rawMemory_Sync.MCU_FLASH_write(target, flash_write_Send, CommunicationTimeout).Error;
                            break;
                        }
                    case AreaTypeT.FPGAconfiguration:
                        {
                            FPGA_FLASH_write_Send fpga_write_Send = new FPGA_FLASH_write_Send();
                            fpga_write_Send.AreaIndex = memoryArea.AreaIndex;
                            fpga_write_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataWritenCount; // add offset if needed
                            fpga_write_Send.Data = dataToSend;
                            errorCode = rawMemory_Sync.FPGA_FLASH_write(target, fpga_write_Send, CommunicationTimeout).Error;
                            break;
                        }
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        {
                            ExtSlowFLASH_write_Send extSlowFlash_write_Send = new ExtSlowFLASH_write_Send();
                            extSlowFlash_write_Send.AreaIndex = memoryArea.AreaIndex;
                            extSlowFlash_write_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataWritenCount;
                            extSlowFlash_write_Send.Data = dataToSend;
                            errorCode = rawMemory_Sync.ExtSlowFLASH_write(target, extSlowFlash_write_Send, CommunicationTimeout).Error;
                            break;
                        }
                    default:
                        {
                            errorCode = ErrorCode.ErrInternalFailed;
                            break;
                        }
                }

                if (errorCode == ErrorCode.ERR_OK)
                {
                    dataWritenCount += (uint)dataToSend.Length;

                    errorCount = 0;

                    // For example, 2048 of 5000 bytes gives 20, and the last block gives 49.
                    lastPercent = (int)((float)dataWritenCount / binaryFileData.Length * 49); // 0 - 48

                    eventParameters = new RawMemoryAPIextension_data(lastPercent, "Flash write: " + dataWritenCount + " B");
                    OnUpdatingStatusChanged(eventParameters);
                }
                else
                {
                    errorCount++;

                    eventParameters = new RawMemoryAPIextension_data(lastPercent, "Flash write error occurred code: " + errorCode);
                    OnUpdatingStatusChanged(eventParameters);

                    if (errorCount >= _maxEnabledErrors)
                    { // break communication

                        eventParameters = new RawMemoryAPIextension_data(lastPercent, "Flash write failed.");
                        OnUpdatingStatusChanged(eventParameters);
                        timer.Stop();
                        return errorCode;
                    }
                }
            }

            // thirdly read written area field to compare
            byte[] recvData = new byte[binaryFileData.Length];

            // Read-back covers exactly the bytes written, after any cropping, at the same
            // addresses and with the same block size.
            while (dataReadCount < recvData.Length)
            {

                long recvSize;
                if ((recvData.Length - dataReadCount) > maximalPacketSize)
                {
                    recvSize = maximalPacketSize;
                }
                else
                {
                    recvSize = recvData.Length - dataReadCount;
                }

                byte[] datas = new byte[] { };

                switch (memoryArea.AreaType)
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        {
                            MCU_FLASH_read_Send flash_read_Send = new MCU_FLASH_read_Send();
                            flash_read_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataReadCount;
                            flash_read_Send.Size = (uint)recvSize;
                            MCU_FLASH_read_Receive receive = rawMemory_Sync.MCU_FLASH_read(target, flash_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    case AreaTypeT.FPGAconfiguration:
                        {
                            FPGA_FLASH_read_Send fpga_read_Send = new FPGA_FLASH_read_Send();
                            fpga_read_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataReadCount;
                            fpga_read_Send.Size = (uint)recvSize;
                            FPGA_FLASH_read_Receive receive = rawMemory_Sync.FPGA_FLASH_read(target, fpga_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        {
                            ExtSlowFLASH_read_Send extSlowFlash_read_Send = new ExtSlowFLASH_read_Send();
                            extSlowFlash_read_Send.AreaIndex = memoryArea.AreaIndex;
                            extSlowFlash_read_Send.StartAddress = memoryArea.StartAddress + offsetAddress + dataReadCount;
                            extSlowFlash_read_Send.Size = (uint)recvSize;
                            ExtSlowFLASH_read_Receive receive = rawMemory_Sync.ExtSlowFLASH_read(target, extSlowFlash_read_Send, CommunicationTimeout);

                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    default:
                        {
                            errorCode = ErrorCode.ErrInternalFailed;
                            break;
                        }
                }


                if (errorCode == ErrorCode.ERR_OK)
                {
                    for (int i = 0; i < datas.Length; i++)
                    {
                        recvData[dataReadCount + i] = datas[i];
                    }

                    dataReadCount += (uint)datas.Length;

                    errorCount = 0;

                    // Read progress fills the 49 to 96 band: 2048 of 5000 bytes gives 19 + 49 =
                    // 68.
                    lastPercent = (int)((float)dataReadCount / binaryFileData.Length * 47) + 49; // 49 - 96

                    eventParameters = new RawMemoryAPIextension_data(lastPercent, "Flash read: " + dataReadCount + " B");
                    OnUpdatingStatusChanged(eventParameters);
                }
                else
                {
                    // As in ReadFlash, read failures are silent until the retry limit is reached.
                    errorCount++;

                    if (errorCount >= _maxEnabledErrors)
                    {
                        eventParameters = new RawMemoryAPIextension_data(lastPercent, "Flash reading failed");
                        OnUpdatingStatusChanged(eventParameters);
                        timer.Stop();

                        return errorCode;
                    }
                }
            }

            // verify 
            eventParameters = new RawMemoryAPIextension_data(98, "Flash verify start.");
            // Comparison starts only after the whole range has been read back. The first differing
            // byte aborts with ErrDataNotValid.
            OnUpdatingStatusChanged(eventParameters);

            for (int i = 0; i < recvData.Length; i++)
            {
                if (recvData[i] != binaryFileData[i])
                {
                    // Reports the absolute address in hex and the byte read from flash in decimal.
                    // Index 5 with StartAddress 0x1000 and offset 0x20 gives 0x1025.
                    eventParameters = new RawMemoryAPIextension_data(98, "Flash verify failed at address 0x" + ((i + memoryArea.StartAddress + offsetAddress).ToString("X")) + " fail value: " + recvData[i]);
                    OnUpdatingStatusChanged(eventParameters);

                    timer.Stop();

                    return ErrorCode.ErrDataNotValid;
                }
            }

            eventParameters = new RawMemoryAPIextension_data(99, "Flash verify ok.");
            OnUpdatingStatusChanged(eventParameters);

            // verification ok now confirm them [app is valid == signed]
            switch (memoryArea.AreaType)
            {
                // Only code areas get AppConfirm, sent once after a successful verify; data and
                // FPGA areas finish with ERR_OK.
                case AreaTypeT.ExecutableCode:
                case AreaTypeT.ExtSlowFlashCode:
                    {
                        AppConfirm_Send appConfirm_Send = new AppConfirm_Send();
                        appConfirm_Send.AreaIndex = memoryArea.AreaIndex;
                        // A failed confirm becomes the method's return value even though the data
                        // verified.
                        errorCode = rawMemory_Sync.AppConfirm(target, appConfirm_Send, CommunicationTimeout).Error;

                        if (errorCode == ErrorCode.ERR_OK)
                        {
                            eventParameters = new RawMemoryAPIextension_data(100, "Code confirmed - ready for run.");
                            OnUpdatingStatusChanged(eventParameters);
                        }
                        else
                        {
                            eventParameters = new RawMemoryAPIextension_data(100, "Confirm code failed.");
                            OnUpdatingStatusChanged(eventParameters);
                        }
                        break;
                    }
                default:
                    {
                        errorCode = ErrorCode.ERR_OK;
                        break;
                    }
            }



            timer.Stop();

            // The timing message follows the confirm result either way.
            eventParameters = new RawMemoryAPIextension_data(100, "Done - total time " + timer.ElapsedMilliseconds / 1000f + " s");
            OnUpdatingStatusChanged(eventParameters);
            return errorCode;

        }

        /// <summary>
        /// Reads back binaryFileData.Length bytes from offset in memoryArea and compares them with
        /// binaryFileData, without writing. Returns ErrInvalidParameter for a range past the area,
        /// the last read error once the retry limit is reached, ErrDataNotValid at the first
        /// mismatch, or ERR_OK.
        /// </summary>
        public ErrorCode VerifyFlash(CommTarget target, MemoryAreaStruct memoryArea, byte[] binaryFileData, uint offset)
        {
            int errorCount = 0;
            uint verifyCount = 0;
            RawMemoryAPIextension_data eventParameters;

            int dataSize = binaryFileData.Length;

            // Oversized data is rejected here even for external slow flash areas, which WriteFlash
            // and UpdateFlash would crop. Verifying a cropped write therefore needs the cropped
            // data passed in.
            if ((offset + dataSize) > memoryArea.AreaSize)
            {
                eventParameters = new RawMemoryAPIextension_data(100, "Invalid read parameters - reading outside memory area.");
                OnUpdatingStatusChanged(eventParameters);


                return ErrorCode.ErrInvalidParameter;
            }

            int percent = 0;

            Stopwatch timer = Stopwatch.StartNew();

            // Holds the device contents for the whole range before any comparison is made.
            byte[] readData = new byte[dataSize];

            uint maximalPacketSize;

            if (memoryArea is MemoryAreaStructExtended structExtended) // struct specifies custom size to transfer
            {
                maximalPacketSize = structExtended.TransferBlockSize;
            }
            else // get block size by area type
            {
                if (memoryArea.AreaType == AreaTypeT.Data || memoryArea.AreaType == AreaTypeT.ExecutableCode || memoryArea.AreaType == AreaTypeT.FPGAconfiguration)
                {
                    maximalPacketSize = BigPacketSize;
                }
                else
                {
                    maximalPacketSize = SmallPacketSize;
                }
            }

            // Same block loop as ReadFlash: it advances by the bytes returned and retries a failed
            // block until the limit is reached.
            while (verifyCount < readData.Length)
            {

                long verifySize;
                if ((readData.Length - verifyCount) > maximalPacketSize)
                {
                    verifySize = maximalPacketSize;
                }
                else
                {
                    verifySize = readData.Length - verifyCount;
                }

                byte[] datas = new byte[] { };
                uint startAddress = memoryArea.StartAddress + offset + verifyCount;

                ErrorCode errorCode;

                switch (memoryArea.AreaType)
                {
                    case AreaTypeT.Data:
                    case AreaTypeT.ExecutableCode:
                        {
                            MCU_FLASH_read_Send flash_read_Send = new MCU_FLASH_read_Send();
                            flash_read_Send.StartAddress = startAddress;
                            flash_read_Send.Size = (uint)verifySize;
                            MCU_FLASH_read_Receive receive = rawMemory_Sync.MCU_FLASH_read(target, flash_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    case AreaTypeT.FPGAconfiguration:
                        {
                            FPGA_FLASH_read_Send fpga_read_Send = new FPGA_FLASH_read_Send();
                            fpga_read_Send.StartAddress = startAddress;
                            fpga_read_Send.Size = (uint)verifySize;
                            FPGA_FLASH_read_Receive receive = rawMemory_Sync.FPGA_FLASH_read(target, fpga_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    case AreaTypeT.ExtSlowFlashCode:
                    case AreaTypeT.ExtSlowFlashData:
                        {
                            ExtSlowFLASH_read_Send extSlowFlash_read_Send = new ExtSlowFLASH_read_Send();
                            extSlowFlash_read_Send.AreaIndex = memoryArea.AreaIndex;
                            extSlowFlash_read_Send.StartAddress = startAddress;
                            extSlowFlash_read_Send.Size = (uint)verifySize;
                            ExtSlowFLASH_read_Receive receive = rawMemory_Sync.ExtSlowFLASH_read(target, extSlowFlash_read_Send, CommunicationTimeout);
                            errorCode = receive.Error;
                            datas = receive.Data;
                            break;
                        }
                    default:
                        {
                            errorCode = ErrorCode.ErrInternalFailed;
                            break;
                        }
                }


                if (errorCode == ErrorCode.ERR_OK)
                {
                    for (int i = 0; i < datas.Length; i++)
                    {
                        readData[verifyCount + i] = datas[i];
                    }

                    verifyCount += (uint)datas.Length;

                    errorCount = 0;

                    // Uses the same 0 to 97 scale as ReadFlash, leaving 98 to 100 for the
                    // comparison messages.
                    percent = (int)((float)verifyCount / binaryFileData.Length * 97);

                    eventParameters = new RawMemoryAPIextension_data(percent, "Flash read: " + verifyCount + " B");
                    OnUpdatingStatusChanged(eventParameters);
                }
                else
                {
                    errorCount++;
                    if (errorCount >= _maxEnabledErrors)
                    { // break communication

                        eventParameters = new RawMemoryAPIextension_data(percent, "Flash reading failed");
                        OnUpdatingStatusChanged(eventParameters);

                        timer.Stop();

                        return errorCode;
                    }
                }
            }

            eventParameters = new RawMemoryAPIextension_data(98, "Flash verify start.");
            OnUpdatingStatusChanged(eventParameters);

            // Compares byte by byte and stops at the first difference.
            for (int i = 0; i < readData.Length; i++)
            {
                if (readData[i] != binaryFileData[i])
                {
                    // Same address and value format as in UpdateFlash: absolute address in hex,
                    // byte read from flash in decimal.
                    eventParameters = new RawMemoryAPIextension_data(98, "Flash verify failed at address 0x" + ((i + memoryArea.StartAddress + offset).ToString("X")) + " fail value: " + readData[i]);
                    OnUpdatingStatusChanged(eventParameters);

                    timer.Stop();

                    return ErrorCode.ErrDataNotValid;
                }
            }

            eventParameters = new RawMemoryAPIextension_data(99, "Flash verify ok.");
            OnUpdatingStatusChanged(eventParameters);

            // Reached only when every byte matched.
            eventParameters = new RawMemoryAPIextension_data(100, "Done - total time " + timer.ElapsedMilliseconds / 1000f + " s");
            OnUpdatingStatusChanged(eventParameters);

            timer.Stop();

            return ErrorCode.ERR_OK;
        }
    }
}
