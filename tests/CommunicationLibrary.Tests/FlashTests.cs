using System.Collections.Generic;
using System.Linq;
using CommunicationLibrary.Communication.API.Bootloader;
using CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory;
using Xunit;

namespace CommunicationLibrary.Tests
{
    public class FlashTests
    {
        [Fact]
        public void J19_UpdateReadVerifyAndEraseFlash()
        {
            using (var s = new TcpSession())
            {
                var flash = new RawMemoryAPIextension();
                var areas = flash.ReadMemoryAreas(s.Main);
                Assert.Equal(ErrorCode.ERR_OK, areas.Error);
                // Read as the extended struct for its TransferBlockSize and AreaSize, which size
                // the image and the overflow check below.
                var code = (MemoryAreaStructExtended)areas.memoryArea.Single(a => a.AreaType == AreaTypeT.ExecutableCode);
                var slow = areas.memoryArea.Single(a => a.AreaType == AreaTypeT.ExtSlowFlashData);

                // Three full transfer blocks plus 10 bytes, so the last transfer is partial; the
                // i*7+1 pattern gives neighbouring bytes different values, so a misplaced block
                // shows up in the comparison.
                var image = Enumerable.Range(0, code.TransferBlockSize * 3 + 10).Select(i => (byte)(i * 7 + 1)).ToArray();
                var progress = new List<RawMemoryAPIextension_data>();
                // Progress events are collected in order: the first must report 0 percent, the
                // last 100 with a message starting with "Done".
                flash.OnUpdatingStatusChanged += p => progress.Add(p);
                Assert.Equal(ErrorCode.ERR_OK, flash.UpdateFlash(s.Main, code, image));
                Assert.Equal(0, progress.First().percent);
                Assert.Equal(100, progress.Last().percent);
                Assert.StartsWith("Done", progress.Last().message);

                Assert.Equal(ErrorCode.ERR_OK, flash.ReadFlash(s.Main, code, 0, (uint)image.Length, out var back));
                Assert.Equal(image, back);
                // Flipping the last byte, which sits in the partial final block, must make
                // verification report ErrDataNotValid.
                image[image.Length - 1] ^= 0xFF;
                Assert.Equal(ErrorCode.ErrDataNotValid, flash.VerifyFlash(s.Main, code, image, 0));

                // After an erase, the whole range reads back as 0xFF.
                Assert.Equal(ErrorCode.ERR_OK, flash.EraseFlash(s.Main, code));
                Assert.Equal(ErrorCode.ERR_OK, flash.ReadFlash(s.Main, code, 0, (uint)image.Length, out back));
                Assert.All(back, b => Assert.Equal(0xFF, b));
                // An image one byte larger than the area is refused with ErrSize.
                Assert.Equal(ErrorCode.ErrSize, flash.UpdateFlash(s.Main, code, new byte[code.AreaSize + 1]));

                // The external slow flash takes longer to erase than one command's timeout.
                Assert.Equal(ErrorCode.ERR_OK, flash.WriteFlash(s.Main, slow, new byte[] { 1, 2, 3 }, 100));
                Assert.Equal(ErrorCode.ERR_OK, flash.EraseFlash(s.Main, slow));
                // Reads the 3 bytes back at offset 100, where they were written, to show the erase
                // covered them.
                Assert.Equal(ErrorCode.ERR_OK, flash.ReadFlash(s.Main, slow, 100, 3, out back));
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, back);
            }
        }

        [Fact]
        public void J20_StartApplicationAndRunFpgaInBootloaderOverVersion1()
        {
            // Packet version 1 with the BootCMD protocol, so the bootloader commands run over the
            // older packet format.
            using (var s = new TcpSession("--version", "1", "--protocol", "BootCMD"))
            {
                var api = new BootloaderAPI();
                var areas = api.Bootloader.ReadMemoryAreas(s.Main).memoryArea;
                Assert.Equal(ErrorCode.ERR_OK, api.Bootloader.StartApplication(s.Main, areas.Single(a => a.AreaType == AreaTypeT.ExecutableCode)));

                // Reads the packet ID before the refused start from the data area, which must fail
                // with ErrInternalFailed, then checks it moved by exactly one.
                ushort next = s.Interface.GetPacketID();
                Assert.Equal(ErrorCode.ErrInternalFailed, api.Bootloader.StartApplication(s.Main, areas.Single(a => a.AreaType == AreaTypeT.Data)));
                Assert.Equal(next + 1, s.Interface.GetPacketID());

                // Running and stopping the FPGA must each show in the state read back: Running
                // after true, Stopped after false.
                Assert.Equal(ErrorCode.ERR_OK, api.Bootloader.RunFpga(s.Main, true));
                var state = api.Bootloader.FpgAstate(s.Main);
                Assert.Equal(ErrorCode.ERR_OK, state.Error);
                Assert.Equal(FPGAstate.Running, state.State);
                Assert.Equal(ErrorCode.ERR_OK, api.Bootloader.RunFpga(s.Main, false));
                Assert.Equal(FPGAstate.Stopped, api.Bootloader.FpgAstate(s.Main).State);
            }
        }

        [Fact]
        public void J21_LicenceHoldsOnlyAfterWriteAndUidReadsGiveBothStores()
        {
            using (var s = new TcpSession("--protocol", "BootCMD"))
            {
                var api = new BootloaderAPI();
                Assert.Equal(ErrorCode.ErrDataNotValid, api.FWlicense.CheckFWlicense(s.Main));
                Assert.Equal(new string((char)0xFF, 32), api.UID.Sync.UID_flash_read(s.Main, 500).UID);
                // After the licence is written the check passes, and the flash UID then equals the
                // hardware UID.
                Assert.Equal(ErrorCode.ERR_OK, api.FWlicense.WriteFWlicense(s.Main));
                Assert.Equal(ErrorCode.ERR_OK, api.FWlicense.CheckFWlicense(s.Main));

                var hw = api.UID.Sync.HW_UID_read(s.Main, 500);
                Assert.Equal(ErrorCode.ERR_OK, hw.Error);
                Assert.Equal(s.Device.HardwareUid, hw.UID);
                Assert.Equal(hw.UID, api.UID.Sync.UID_flash_read(s.Main, 500).UID);

                // Deleting the licence makes the check fail again with ErrDataNotValid.
                Assert.Equal(ErrorCode.ERR_OK, api.FWlicense.DeleteFWlicense(s.Main));
                Assert.Equal(ErrorCode.ErrDataNotValid, api.FWlicense.CheckFWlicense(s.Main));
            }
        }
    }
}
