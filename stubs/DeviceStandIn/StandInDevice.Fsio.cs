// Stand-in for the device's file store (FSIO): two drives kept in memory, each with a flat file list in
// which an item names its parent by index (a top-level item names itself); size 0 is a folder.
using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationLibrary.Communication.Utils.Variables;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        private class FsioDrive
        {
            public byte Index;
            public string Name;
            public uint Size;
            public readonly List<FsioFile> Files = new List<FsioFile>();
        }

        private class FsioFile
        {
            public ushort Index;
            public ushort Parent;
            public ushort Attributes;
            public ushort Version;
            public uint Timestamp;
            public string Name;
            /// <summary>The file's bytes; the length, fixed at creation, is its size (0 = folder).</summary>
            public byte[] Content;
        }

        /// <summary>Entries of each drive's file table, as the drive list reports it.</summary>
        private const uint FsioTableSize = 256;

        private readonly List<FsioDrive> _drives = new List<FsioDrive>
        {
            new FsioDrive { Index = 0, Name = "Flash", Size = 1 << 20 },
            new FsioDrive { Index = 1, Name = "Card", Size = 8 << 20 },
        };

        /// <summary>The drive named by request byte 0, or null.</summary>
        private FsioDrive FsioDriveOf(List<byte> data)
        {
            return _drives.FirstOrDefault(d => d.Index == data[0]);
        }

        /// <summary>The item named by request bytes 0 (drive) and 1..2 (file index), or null.</summary>
        private FsioFile FsioFileOf(List<byte> data)
        {
            return FsioDriveOf(data)?.Files.FirstOrDefault(f => f.Index == GetVariable.GetUint16(data, 1));
        }

        /// <summary>0x190: the drives.</summary>
        [Command(0x190)]
        private Reply FsioDriveList(Request request)
        {
            var data = new List<byte> { (byte)_drives.Count };
            foreach (var drive in _drives)
            {
                data.Add(drive.Index);
                PutVariable.PutUint32(ref data, drive.Size);
                PutVariable.PutString(ref data, drive.Name, 32);
                PutVariable.PutUint32(ref data, FsioTableSize);
            }
            return Reply.Ok(data);
        }

        /// <summary>0x191: every item of one drive in one reply.</summary>
        [Command(0x191)]
        private Reply FsioFileList(Request request)
        {
            var drive = FsioDriveOf(request.Data);
            if (drive == null)
            {
                return Reply.Err(4);
            }
            var data = new List<byte>();
            PutVariable.PutUint16(ref data, 0);
            PutVariable.PutUint16(ref data, (ushort)drive.Files.Count);
            foreach (var file in drive.Files)
            {
                data.Add(1);
                data.Add(drive.Index);
                PutVariable.PutUint16(ref data, file.Index);
                PutVariable.PutUint16(ref data, file.Parent);
                data.Add(0);
                PutVariable.PutUint16(ref data, file.Attributes);
                PutVariable.PutUint16(ref data, file.Version);
                PutVariable.PutUint32(ref data, (uint)file.Content.Length);
                PutVariable.PutString(ref data, file.Name, 32);
                PutVariable.PutUint32(ref data, file.Timestamp);
            }
            return Reply.Ok(data);
        }

        /// <summary>0x113: a file or folder under an existing item or at the top; the lowest free index.</summary>
        [Command(0x113)]
        private Reply FsioCreate(Request request)
        {
            var data = request.Data;
            var drive = FsioDriveOf(data);
            bool hasParent = data[1] != 0;
            ushort parent = GetVariable.GetUint16(data, 2);
            if (drive == null || (hasParent && drive.Files.All(f => f.Index != parent)))
            {
                return Reply.Err(4);
            }
            ushort index = 0;
            while (drive.Files.Any(f => f.Index == index))
            {
                index++;
            }
            drive.Files.Add(new FsioFile
            {
                Index = index,
                Parent = hasParent ? parent : index,
                Content = new byte[GetVariable.GetUint32(data, 4)],
                Version = GetVariable.GetUint16(data, 8),
                Attributes = GetVariable.GetUint16(data, 10),
                Timestamp = GetVariable.GetUint32(data, 12),
                Name = GetVariable.GetString(data, 16, 32),
            });
            var reply = new List<byte> { drive.Index };
            PutVariable.PutUint16(ref reply, index);
            return Reply.Ok(reply);
        }

        /// <summary>0x114: an item and everything below it.</summary>
        [Command(0x114)]
        private Reply FsioDelete(Request request)
        {
            var file = FsioFileOf(request.Data);
            if (file == null)
            {
                return Reply.Err(4);
            }
            var files = FsioDriveOf(request.Data).Files;
            var doomed = new List<FsioFile> { file };
            for (int i = 0; i < doomed.Count; i++)
            {
                doomed.AddRange(files.Where(f => f.Parent == doomed[i].Index && f != doomed[i]));
            }
            files.RemoveAll(doomed.Contains);
            return Reply.Ok();
        }

        /// <summary>0x11F: empties one drive's file list, or every drive's for 0xFF.</summary>
        [Command(0x11F)]
        private Reply FsioFormat(Request request)
        {
            var drives = request.Data[0] == 0xFF ? _drives : _drives.Where(d => d.Index == request.Data[0]).ToList();
            if (drives.Count == 0)
            {
                return Reply.Err(4);
            }
            drives.ForEach(d => d.Files.Clear());
            return Reply.Ok();
        }

        /// <summary>0x112: bytes at an offset inside the file's fixed size.</summary>
        [Command(0x112)]
        private Reply FsioWrite(Request request)
        {
            var data = request.Data;
            var file = FsioFileOf(data);
            if (file == null)
            {
                return Reply.Err(4);
            }
            uint offset = GetVariable.GetUint32(data, 3);
            uint length = GetVariable.GetUint32(data, 7);
            if ((long)offset + length > file.Content.Length || data.Count - 11 < length)
            {
                return Reply.Err(4);
            }
            data.CopyTo(11, file.Content, (int)offset, (int)length);
            return Reply.Ok();
        }

        /// <summary>0x192: up to the asked size from an offset; the reply counts the bytes that follow.</summary>
        [Command(0x192)]
        private Reply FsioRead(Request request)
        {
            var data = request.Data;
            var file = FsioFileOf(data);
            uint offset = GetVariable.GetUint32(data, 3);
            if (file == null || offset > file.Content.Length)
            {
                return Reply.Err(4);
            }
            uint count = Math.Min(GetVariable.GetUint32(data, 7), (uint)file.Content.Length - offset);
            var reply = data.GetRange(0, 7);
            PutVariable.PutUint32(ref reply, count);
            reply.AddRange(file.Content.Skip((int)offset).Take((int)count));
            return Reply.Ok(reply);
        }
    }
}
