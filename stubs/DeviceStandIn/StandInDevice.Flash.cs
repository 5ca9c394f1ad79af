// Stand-in for the device's flash memory and bootloader commands (memory-area table; MCU, FPGA and external
// slow-flash write, read and erase; application run and confirm; FPGA run and state) and for its UIDs: a fixed
// hardware UID and a separate UID store in flash, which the firmware licence compares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommunicationLibrary.Communication.Utils.Variables;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>One memory area: its table record and the bytes behind it (erased = 0xFF).</summary>
        public class MemoryArea
        {
            public byte Index, Type;
            public uint Start;
            public ushort TransferBlockSize, SectorSize;
            public string Name;
            public byte[] Bytes;
            public bool Confirmed;

            public uint End => Start + (uint)Bytes.Length;

            public MemoryArea(byte index, byte type, uint start, int size, ushort block, ushort sector, string name)
            {
                Index = index; Type = type; Start = start; TransferBlockSize = block; SectorSize = sector; Name = name;
                Bytes = Enumerable.Repeat((byte)0xFF, size).ToArray();
            }
        }

        /// <summary>Area types: 0 data, 1 executable code, 2 FPGA configuration, 3/4 external slow flash.</summary>
        public readonly List<MemoryArea> Areas = new List<MemoryArea>
        {
            new MemoryArea(0, 1, 0x08004000, 0x4000, 256, 2048, "Application"),
            new MemoryArea(1, 0, 0x0800C000, 0x1000, 256, 2048, "Data"),
            new MemoryArea(2, 2, 0x00100000, 0x2000, 512, 4096, "FPGA"),
            new MemoryArea(3, 4, 0x90000000, 0x2000, 64, 4096, "ExtFlash"),
        };

        /// <summary>The external slow flash takes this long to erase one sector.</summary>
        public int SlowFlashSectorEraseMs = 700;

        /// <summary>Index of the area whose application was last started, -1 none.</summary>
        public int RunningApp = -1;

        /// <summary>FPGA state: 0 stopped, 2 running.</summary>
        public byte FpgaState;

        public string HardwareUid = "SI0001-7F3A9C20B5D14E66";
        public byte[] UidFlash = Enumerable.Repeat((byte)0xFF, 32).ToArray();

        /// <summary>Area types a command works on: MCU 0x11/0x12/0x91, FPGA 0x15/0x16/0x95, app 0x13/0x14, else external.</summary>
        private static byte[] AreaTypes(uint code)
        {
            switch (code & 0x7F)
            {
                case 0x11: case 0x12: return new byte[] { 0, 1 };
                case 0x15: case 0x16: return new byte[] { 2 };
                case 0x13: case 0x14: return new byte[] { 1, 3 };
                default: return new byte[] { 3, 4 };
            }
        }

        /// <summary>The area named by request byte 0, if the command works on its type.</summary>
        private MemoryArea IndexedArea(Request request)
        {
            return Areas.FirstOrDefault(a => a.Index == request.Data[0] && AreaTypes(request.Code).Contains(a.Type));
        }

        /// <summary>0x90: the extended table.</summary>
        [Command(0x90)]
        private Reply MemoryAreas(Request request)
        {
            var data = new List<byte> { 0xFF, 0x01, (byte)Areas.Count };
            foreach (var area in Areas)
            {
                data.Add(area.Index);
                PutVariable.PutUint32(ref data, area.Start);
                PutVariable.PutUint32(ref data, (uint)area.Bytes.Length);
                data.Add(area.Type);
                PutVariable.PutUint16(ref data, area.TransferBlockSize);
                PutVariable.PutUint16(ref data, area.SectorSize);
                PutVariable.PutString(ref data, area.Name, 32);
            }
            return Reply.Ok(data);
        }

        /// <summary>0x11/0x15/0x18: [idx][address u32][length u32][data] at an absolute address inside the area.</summary>
        [Command(0x11)]
        [Command(0x15)]
        [Command(0x18)]
        private Reply FlashWrite(Request request)
        {
            var area = IndexedArea(request);
            uint address = GetVariable.GetUint32(request.Data, 1);
            uint length = GetVariable.GetUint32(request.Data, 5);
            if (area == null || length != request.Data.Count - 9 || address < area.Start || address + length > area.End)
            {
                return Reply.Err(4);
            }
            request.Data.CopyTo(9, area.Bytes, (int)(address - area.Start), (int)length);
            return Reply.Ok();
        }

        /// <summary>0x12/0x16/0x19: [idx] erases the whole area; the external slow flash takes its time per sector.</summary>
        [Command(0x12)]
        [Command(0x16)]
        [Command(0x19)]
        private Reply FlashErase(Request request)
        {
            var area = IndexedArea(request);
            if (area == null)
            {
                return Reply.Err(4);
            }
            if (area.Type >= 3)
            {
                Thread.Sleep(SlowFlashSectorEraseMs * (area.Bytes.Length / area.SectorSize));
            }
            area.Bytes = Enumerable.Repeat((byte)0xFF, area.Bytes.Length).ToArray();
            area.Confirmed = false;
            return Reply.Ok();
        }

        /// <summary>0x91/0x95: [address u32][size u32], area found by address; 0x98: [idx] first. n = what the area holds.</summary>
        [Command(0x91)]
        [Command(0x95)]
        [Command(0x98)]
        private Reply FlashRead(Request request)
        {
            int at = request.Code == 0x98 ? 1 : 0;
            uint address = GetVariable.GetUint32(request.Data, at);
            uint size = GetVariable.GetUint32(request.Data, at + 4);
            var area = at == 1
                ? IndexedArea(request)
                : Areas.FirstOrDefault(a => AreaTypes(request.Code).Contains(a.Type) && address >= a.Start && address < a.End);
            if (area == null || address < area.Start || address >= area.End)
            {
                return Reply.Err(4);
            }
            uint n = Math.Min(size, area.End - address);
            var data = request.Data.Take(at).ToList();
            PutVariable.PutUint32(ref data, address);
            PutVariable.PutUint32(ref data, n);
            data.AddRange(area.Bytes.Skip((int)(address - area.Start)).Take((int)n));
            return Reply.Ok(data);
        }

        /// <summary>0x13: [idx] starts the application in a code area.</summary>
        [Command(0x13)]
        private Reply AppRun(Request request)
        {
            var area = IndexedArea(request);
            if (area == null)
            {
                return Reply.Err(4);
            }
            RunningApp = area.Index;
            return Reply.Ok();
        }

        /// <summary>0x14: [idx] marks the code in the area valid.</summary>
        [Command(0x14)]
        private Reply AppConfirm(Request request)
        {
            var area = IndexedArea(request);
            if (area == null)
            {
                return Reply.Err(4);
            }
            area.Confirmed = true;
            return Reply.Ok();
        }

        /// <summary>0x17: [0] 0 stop, 1 start.</summary>
        [Command(0x17)]
        private Reply FpgaRun(Request request)
        {
            if (request.Data[0] > 1)
            {
                return Reply.Err(4);
            }
            FpgaState = (byte)(request.Data[0] == 1 ? 2 : 0);
            return Reply.Ok();
        }

        /// <summary>0x97: the FPGA state.</summary>
        [Command(0x97)]
        private Reply FpgaStateRead(Request request)
        {
            return Reply.Ok(new[] { FpgaState });
        }

        /// <summary>0xA0: the hardware UID, 32 bytes NUL-padded.</summary>
        [Command(0xA0)]
        private Reply HardwareUidRead(Request request)
        {
            var data = new List<byte>();
            PutVariable.PutString(ref data, HardwareUid, 32);
            return Reply.Ok(data);
        }

        /// <summary>0xA1: the UID store in flash as last written.</summary>
        [Command(0xA1)]
        private Reply UidFlashRead(Request request)
        {
            return Reply.Ok(UidFlash);
        }

        /// <summary>0x21: exactly 32 bytes into the UID store.</summary>
        [Command(0x21)]
        private Reply UidFlashWrite(Request request)
        {
            if (request.Data.Count != 32)
            {
                return Reply.Err(4);
            }
            UidFlash = request.Data.ToArray();
            return Reply.Ok();
        }
    }
}
