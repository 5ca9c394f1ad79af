using System;
using System.Linq;
using System.Threading;
using CommunicationLibrary.Communication.API.GrowLight;
using CommunicationLibrary.Communication.API.Spectrometer;
using CommunicationLibrary.Communication.APIextensions.FSIO_Client;
using CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems;
using CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems.FSIOtree;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO;
using Xunit;

namespace CommunicationLibrary.Tests
{
    public class FsioTests
    {
        [Fact]
        public void J17_DriveListCreateWriteReadListDeleteFormat()
        {
            using (var s = new TcpSession())
            {
                var fsio = new SpectrometerAPI().FSIO.Sync;
                var drives = fsio.ReadDriveList(s.Main, 500);
                Assert.Equal(ErrorCode.ERR_OK, drives.Error);
                // Exactly two drives, whose names hold no colon; the colon appears only in built
                // paths.
                Assert.Equal(2, drives.DriveList.Count);
                Assert.All(drives.DriveList, d => Assert.DoesNotContain(":", d.DriveName));
                // The second drive's index addresses every request below.
                byte drive = drives.DriveList[1].DriveIndex;
                var listRequest = new FSIO_ReadFileList_Send { DriveIndex = drive };

                var create = new FSIO_CreateFile_Send { DriveIndex = drive, fileName = "log.txt", fileSize = 8, fileVersion = 3, creationTimestamp = 1234 };
                var created = fsio.CreateFile(s.Main, create, 500);
                Assert.Equal(ErrorCode.ERR_OK, created.Error);
                var bytes = new byte[] { 1, 2, 3, 4, 5, 6 };
                // Six bytes at offset 2 end exactly at the file's declared size of 8.
                var write = new FSIO_WriteFile_Send { DriveIndex = drive, FileIndex = created.FileIndex, Offset = 2, Data = bytes };
                Assert.Equal(ErrorCode.ERR_OK, fsio.WriteFile(s.Main, write, 500).Error);

                // Asking for 100 bytes from offset 2 returns only the 6 that lie before the end of
                // the 8-byte file.
                var read = fsio.ReadFile(s.Main, new FSIO_ReadFile_Send { DriveIndex = drive, FileIndex = created.FileIndex, Offset = 2, DataSize = 100 }, 500);
                Assert.Equal(ErrorCode.ERR_OK, read.Error);
                Assert.Equal(6u, read.DataSize);
                Assert.Equal(bytes, read.Data);

                var item = Assert.Single(fsio.ReadFileList(s.Main, listRequest, 500).FileList);
                Assert.Equal("log.txt", item.FileName);
                Assert.Equal(8u, item.FileSize);
                // A file at the drive's top lists its own index as the one it depends on.
                Assert.Equal(item.FileIndex, item.DependedOnIndex);
                Assert.Equal(1234u, item.TimeStampOfCreation);

                var done = new ManualResetEventSlim();
                FSIO_ReadFileList_Receive asyncList = null;
                // The asynchronous variant reports through a callback; the event lets the test
                // wait up to 2000 ms for it.
                new GrowLightAPI().FSIO.Async.ReadFileList(s.Main, listRequest, 500, (t, r) => { asyncList = r; done.Set(); });
                Assert.True(done.Wait(2000));
                Assert.Equal(created.FileIndex, Assert.Single(asyncList.FileList).FileIndex);

                var delete = new FSIO_DeleteFile_Send { DriveIndex = drive, FileIndex = created.FileIndex };
                Assert.Equal(ErrorCode.ERR_OK, fsio.DeleteFile(s.Main, delete, 500).Error);
                Assert.Empty(fsio.ReadFileList(s.Main, listRequest, 500).FileList);

                // The file is created again so the format has something to remove; format gets a
                // longer timeout of 1000 ms.
                Assert.Equal(ErrorCode.ERR_OK, fsio.CreateFile(s.Main, create, 500).Error);
                Assert.Equal(ErrorCode.ERR_OK, fsio.FormatDrive(s.Main, new FSIO_FormatDrive_Send { DriveIndex = drive }, 1000).Error);
                Assert.Empty(fsio.ReadFileList(s.Main, listRequest, 500).FileList);
            }
        }

        [Fact]
        public void J18_ClientPathsTreeFileReadWriteDeleteAndFormat()
        {
            using (var s = new TcpSession())
            {
                var client = new FSIOclient(s.Main);
                Assert.Equal(ErrorCode.ERR_OK, client.UpdateFSIOdrivesAndFiles());
                string drive = client.Drive[0].Name;
                var creationTime = new DateTime(2024, 5, 6, 7, 8, 9);
                // A folder directly under the first drive; the file below names its parent path
                // without the colon.
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFolder(drive, "logs", 0, creationTime, out _));
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFile(drive + "\\logs", "day.bin", 2500, 1, 0, creationTime, out var created));

                string path = FSIO_PathConverter.GetPath(client.Drive, created);
                // The built path inserts ":" after the drive name.
                Assert.Equal(drive + ":\\logs\\day.bin", path);
                var buffer = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
                var file = client.FileOpen(path);
                Assert.NotNull(file);
                Assert.Equal(ErrorCode.ERR_OK, client.FileWrite(file, 0, buffer));
                Assert.Equal(ErrorCode.ERR_OK, client.FileClose(file));
                // The file is reopened so the read goes through a fresh handle after the close.
                file = client.FileOpen(path);
                Assert.Equal(ErrorCode.ERR_OK, client.FileRead(file, 0, 2500, out var back));
                Assert.Equal(buffer, back);
                Assert.Equal(ErrorCode.ERR_OK, client.FileClose(file));

                // The root has one child per drive; the first drive holds just the folder, and the
                // folder just the file.
                var tree = FSIO_PathConverter.GetFileSystemTree(s.Main, client.Drive);
                Assert.Equal(FSIOtreeItemType.Root, tree.ItemType);
                Assert.Equal(2, tree.Child.Count);
                Assert.Equal(FSIOtreeItemType.Drive, tree.Child[0].ItemType);
                var folderNode = Assert.Single(tree.Child[0].Child);
                Assert.Equal(FSIOtreeItemType.Folder, folderNode.ItemType);
                var fileNode = Assert.Single(folderNode.Child);
                Assert.Equal(FSIOtreeItemType.File, fileNode.ItemType);
                Assert.Equal("day.bin", fileNode.Name);

                // Deleting the folder also removes the file inside it, leaving the drive with no
                // items.
                Assert.Equal(ErrorCode.ERR_OK, client.DeleteFileOrFolder(drive + "\\logs"));
                Assert.Empty(client.Drive[0].File);

                Assert.Equal(ErrorCode.ERR_OK, client.CreateFolder(drive, "a", 0, creationTime, out _));
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFolder(client.Drive[1].Name, "b", 0, creationTime, out _));
                // Formatting all drives clears both; the refresh that follows shows the device
                // itself, not just the client's cache, is empty.
                Assert.Equal(ErrorCode.ERR_OK, client.FormatAllDrives());
                Assert.Equal(ErrorCode.ERR_OK, client.UpdateFSIOdrivesAndFiles());
                Assert.All(client.Drive, d => Assert.Empty(d.File));
            }
        }

        [Fact]
        public void ClientRefusesOpeningAFolderWritingPastTheEndDeletingAnOpenFileAndPathsAtTheWrongLevel()
        {
            using (var s = new TcpSession())
            {
                var client = new FSIOclient(s.Main);
                Assert.Equal(ErrorCode.ERR_OK, client.UpdateFSIOdrivesAndFiles());
                // The second drive, holding cfg, with a.ini and sub inside it and x.txt inside
                // sub.
                string drive = client.Drive[1].Name;
                string folder = drive + "\\cfg";
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFolder(drive, "cfg", 0, DateTime.Now, out _));
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFile(folder, "a.ini", 16, 0, 0, DateTime.Now, out _));
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFolder(folder, "sub", 0, DateTime.Now, out _));
                Assert.Equal(ErrorCode.ERR_OK, client.CreateFile(folder + "\\sub", "x.txt", 4, 0, 0, DateTime.Now, out var nested));

                // A path resolves only where the item's whole parent chain up to the drive's top matches it.
                Assert.Null(FSIO_PathConverter.FindFile(client.Drive, drive + ":\\sub\\x.txt"));
                // a.ini sits under cfg, so a path naming it at the drive's top is refused with
                // ErrInvalidParameter.
                Assert.Equal(ErrorCode.ErrInvalidParameter, client.DeleteFileOrFolder(drive + ":\\a.ini"));
                Assert.Equal(nested, FSIO_PathConverter.FindFile(client.Drive, folder + "\\sub\\x.txt"));

                // Opening a folder's path gives no file handle.
                Assert.Null(client.FileOpen(folder));
                var file = client.FileOpen(folder + "\\a.ini");
                // Seven bytes at offset 10 would end at 17, past the 16-byte file, so the write is
                // refused.
                Assert.Equal(ErrorCode.ErrInvalidParameter, client.FileWrite(file, 10, new byte[7]));
                // A file cannot be deleted while open; after the close, the same delete succeeds
                // and the path no longer resolves.
                Assert.Equal(ErrorCode.ErrOpened, client.DeleteFileOrFolder(file));
                Assert.Equal(ErrorCode.ERR_OK, client.FileClose(file));
                Assert.Equal(ErrorCode.ERR_OK, client.DeleteFileOrFolder(file));
                Assert.Null(FSIO_PathConverter.FindFile(client.Drive, folder + "\\a.ini"));
            }
        }
    }
}
