using CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO;
using CommunicationLibrary.Communication.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommunicationLibrary.Communication.APIextensions.FSIO_Client
{
    /// <summary>
    /// Writes commands to FSIO
    /// </summary>
    public class FSIOclient
    {
        /// <summary>
        /// Container for simple access to commands
        /// </summary>
        Generic_CMDcontainer<FSIO_Async, FSIO_Sync> FSIO;
        /// <summary>
        /// Read and written only through the Target property, which guards it with _TargetLock.
        /// </summary>
        CommTarget _Target;
        /// <summary>
        /// Timeout used in synchronous commands 
        /// </summary>
        private int timeout = 500;
        /// <summary>
        /// Applies to every synchronous command sent by this instance, except formatting, which
        /// multiplies it.
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        /// <summary>
        /// Target on witch perform commands 
        /// </summary>
        private CommTarget Target
        {
            get 
            {
                lock (_TargetLock)
                {
                    return _Target;
                }
            }
            set 
            { 
                lock (_TargetLock)
                {
                    _Target = value;
                }
            }
        }

        /// <summary>
        /// List od FSIO drives and corresponding files lists
        /// </summary>
        public List<FSIOdriveItem> Drive { get; set; }

        /// <summary>
        /// Creates instance of <c>FSIOclient</c>
        /// </summary>
        /// <param name="target">Target on witch perform commands</param>
        public FSIOclient(CommTarget target)
        {
            FSIO = new Generic_CMDcontainer<FSIO_Async, FSIO_Sync>();
            Target = target;
            Drive = new List<FSIOdriveItem>();
        }
        /// <summary>
        /// Creates instance of <c>FSIOclient</c>
        /// </summary>
        /// <param name="target">Target on witch perform commands</param>
        /// <param name="FSIO">FSIO commands container</param>
        public FSIOclient(CommTarget target,Generic_CMDcontainer<FSIO_Async, FSIO_Sync> FSIO)
        {
            this.FSIO = FSIO;
            Target = target;
            Drive = new List<FSIOdriveItem>();
        }
        /// <summary>
        /// Where both locks are taken, OpenedFileAccessLock is acquired before DriveAccessLock, as
        /// in DeleteFileOrFolder; taking them in the other order elsewhere could deadlock.
        /// </summary>
        private readonly object _TargetLock = new object();
        private readonly object DriveAccessLock = new object();
        /// <summary>
        /// Files opened by this instance; a file appears here at most once, because FileOpen
        /// refuses duplicates.
        /// </summary>
        private List<FSIOfileItem> OpenedFile = new List<FSIOfileItem>();
        /// <summary>
        /// Files with a read or write in progress; FileClose and DeleteFileOrFolder return ErrInUse
        /// while a file is listed here.
        /// </summary>
        private List<FSIOfileItem> OpenedFileInProcess = new List<FSIOfileItem>();
        private object OpenedFileAccessLock = new object();
        /// <summary>
        /// If device declines command becouse of its length, change it
        /// </summary>
        public uint MaxDataBlockInRWFilePacket = 1024;
        /// <summary>
        /// Defines max failed attempts befor give up attempting reading/writing
        /// </summary>
        public int MaxEnabledErrors = 2;
        /// <summary>
        /// Time in DataTime object of latest drive list update
        /// </summary>
        public DateTime TimeOfLastDriveListUpdate;
        /// <summary>
        /// Updates drive list.
        /// 
        /// If drive list is empty, file lists are not read
        /// </summary>
        public ErrorCode UpdateFSIOdrivesAndFiles()
        {
            // The new list is built outside the lock and swapped in at the end, so readers never
            // see a half-built drive list.
            var drives = new List<FSIOdriveItem>();
            //1 read drives
            var readDriveList = FSIO.Sync.ReadDriveList(Target, timeout);
            if(readDriveList.Error != ErrorCode.ERR_OK)
            {
                return readDriveList.Error;
            }
            // The timestamp is set once the drive list has been read, even if some file lists then
            // fail.
            TimeOfLastDriveListUpdate = DateTime.Now;
            foreach (var drive in readDriveList.DriveList)
            {
                var DriveRecord = new FSIOdriveItem(drive);
                drives.Add(DriveRecord);
            }
            //2 foreach drive read filelist
            var ret = ErrorCode.ERR_OK;
            int i = 0;
            foreach(var drive in drives)
            {
                var toSend = new FSIO_ReadFileList_Send();
                toSend.DriveIndex = drive.DriveIndex;
                var recive = FSIO.Sync.ReadFileList(Target, toSend, timeout);
                if (recive.Error != ErrorCode.ERR_OK)
                {
                    // A failing drive does not stop the loop; the last error seen is returned,
                    // while the drives that answered keep their file lists.
                    ret = recive.Error;
                    drives[i].FileListError = ErrorCode.ErrNotAvailable;
                }
                else
                {
                    var files = new List<FSIOfileItem>();
                    foreach(var file in recive.FileList)
                    {
                        var newFile = new FSIOfileItem(file);
                        files.Add(newFile);
                    }
                    drives[i].File.AddRange(files);
                    drives[i].FileListError = ErrorCode.ERR_OK;
                    drives[i].TimeOfLastFileListUpdate = DateTime.Now;
                }
                i++;
            }
            //3 update tree and drives
            lock (DriveAccessLock)
            {
                // The reference is replaced as a whole, so items held from the previous list go
                // stale and no longer appear in Drive.
                Drive = drives;
            }
            return ret;
        }
        /// <summary>
        /// Opens file for editing
        /// </summary>
        /// <param name="path">Path of a file.</param>
        /// <returns>Null if error has occurred or file is already opened.</returns>
        public FSIOfileItem FileOpen(string path)
        {
            FSIOfileItem file;
            lock (DriveAccessLock)
            {
                // The lookup runs under the lock, but the file it returns is used after the lock
                // is released.
                file = FSIO_PathConverter.FindFile(Drive, path);
            }
            return FileOpen(file);
        }
        /// <summary>
        /// Opens file for editing
        /// </summary>
        /// <param name="file">File object.</param>
        /// <returns>Null if error has occurred or file is already opened.</returns>
        public FSIOfileItem FileOpen(FSIOfileItem file)
        {
            if(file == null)
            {
                return null;
            }
            // Any item with size zero counts as a folder, including empty files, so these cannot
            // be opened.
            if(file.IsFolder)
            {
                return null;
            }
            if(!file.FileExist)
            {
                return null;
            }
            // A file missing from the current drive list is not opened.
            bool fileListed = false;
            lock (DriveAccessLock)
            {
                foreach (var drive in Drive)
                {
                    foreach (var refFile in drive.File)
                    {
                        if (refFile.Equals(file))
                        {
                            fileListed = true;
                            break;
                        }
                    }
                    if (fileListed)
                    {
                        break;
                    }
                }
            }
            if (!fileListed)
            {
                return null;
            }
            lock(OpenedFileAccessLock)
            {
                // Equals compares field values rather than references, so a separate item
                // describing the same file is also refused.
                foreach(var file_ in OpenedFile)
                {
                    if(file_.Equals(file))
                    {
                        return null;
                    }
                }
                OpenedFile.Add(file);
            }
            return file;
        }
        /// <summary>
        /// Closes opened file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public ErrorCode FileClose(FSIOfileItem file)
        {            
            lock (OpenedFileAccessLock)
            {
                // A file being read or written cannot be closed until that transfer removes it
                // from the in-process list.
                foreach(var file_ in OpenedFileInProcess)
                {
                    if(file_.Equals(file))
                    {
                        return ErrorCode.ErrInUse;
                    }
                }
                for (int i = 0; i < OpenedFile.Count; i++)
                {
                    if (OpenedFile[i].Equals(file))
                    {
                        OpenedFile.RemoveAt(i);
                        return ErrorCode.ERR_OK;
                    }
                }
            }
            // Closing a file that is not open gives ErrInvalidParameter rather than ErrClosed.
            return ErrorCode.ErrInvalidParameter;
        }
        /// <summary>
        /// Writes data in opened file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="offset"></param>
        /// <param name="data"></param>
        /// <returns>
        /// ERR_OK - operation succeded one or more packets later 
        /// ErrInternalFailed - unexcpected internal error
        /// ErrClosed - when file is not opened in this instance of API
        /// ErrInvalidParameter - when offset + data length is bigger then file 
        /// </returns>
        public ErrorCode FileWrite(FSIOfileItem file, uint offset, byte[] data)
        {
            var ret = ErrorCode.ErrInternalFailed;
            lock (OpenedFileAccessLock)
            {
                bool isOpen = false;
                foreach (var file_ in OpenedFile)
                {
                    if (file_.Equals(file))
                    {
                        isOpen = true;
                    }
                }
                if (!isOpen)
                {
                    return ErrorCode.ErrClosed;
                }
                // The file is marked in process before the lock is released, so a concurrent close
                // or delete is refused for the whole transfer.
                OpenedFileInProcess.Add(file);
            }
            // The sum is computed in long, so a large offset cannot wrap around and pass the size
            // check.
            if (offset + data.Length <= file.FileSize)
            {
                int NumberOfError = 0;
                uint DataWritenIndex = 0;
                // With empty data the loop never runs and ret stays ErrInternalFailed.
                while (DataWritenIndex < data.Length)
                {
                    uint dataRest = (uint) data.Length - DataWritenIndex;
                    uint dataToWrite = MaxDataBlockInRWFilePacket <= dataRest ? MaxDataBlockInRWFilePacket : dataRest;
                    byte[] dataForPacket = new byte[dataToWrite];
                    for (int i = 0; i < dataToWrite; i++)
                    {
                        dataForPacket[i] = data[DataWritenIndex + i];
                    }
                    var writeFileRequest = new FSIO_WriteFile_Send();
                    writeFileRequest.Offset = offset + DataWritenIndex;
                    writeFileRequest.DriveIndex = file.DriveIndex;
                    writeFileRequest.FileIndex = file.FileIndex;
                    writeFileRequest.Data = dataForPacket;
                    ret = FSIO.Sync.WriteFile(Target, writeFileRequest, timeout).Error;
                    if (ret == ErrorCode.ERR_OK)
                    {
                        DataWritenIndex = DataWritenIndex + dataToWrite;
                        //continue writing chunks of data or even return if last chunk was written

                    }
                    else
                    {
                        // A failed chunk is retried at the same offset, because the index only
                        // advances on success.
                        NumberOfError++;
                        if (NumberOfError >= MaxEnabledErrors)
                        {
                            // On giving up, the error of the last failed packet is returned, and
                            // earlier chunks may already have been written.
                            break; //max chance exceeded
                        }
                    }
                }
            }
            else
            {
                ret = ErrorCode.ErrInvalidParameter;
            }
            lock (OpenedFileAccessLock)
            {
                // Remove takes out only the first equal entry, so each transfer removes just its
                // own mark.
                OpenedFileInProcess.Remove(file);
            }
            return ret;
        }
        /// <summary>
        /// Read file opened in this api instance
        /// </summary>
        /// <param name="file"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <param name="data">To avoid confution allways set to empty table, use out</param>
        /// <returns>
        /// ERR_OK - operation succeded one or more packets later 
        /// ErrInternalFailed - unexcpected internal error
        /// ErrClosed - when file is not opened in this instance of API
        /// ErrInvalidParameter - when offset + size is bigger then file 
        /// </returns>
        public ErrorCode FileRead(FSIOfileItem file, uint offset, uint size, out byte[] data)
        {
            // Data is always assigned, so on ErrClosed or ErrInvalidParameter callers get an empty
            // array.
            data = new byte[0];
            var ret = ErrorCode.ErrInternalFailed;
            lock (OpenedFileAccessLock)
            {
                bool isOpen = false;
                foreach (var file_ in OpenedFile)
                {
                    if (file_.Equals(file))
                    {
                        isOpen = true;
                    }
                }
                if (!isOpen)
                {
                    return ErrorCode.ErrClosed;
                }
                OpenedFileInProcess.Add(file);
            }
            // Both values are uint, so a very large offset plus size can wrap around and pass this
            // check.
            if (offset + size <= file.FileSize)
            {
                int NumberOfError = 0;
                var dataList = new List<byte>();
                uint DataReadIndex = 0;
                // With size zero the loop never runs and the call returns ErrInternalFailed with
                // empty data.
                while (DataReadIndex < size)
                {
                    uint dataRest = size - DataReadIndex;
                    uint dataToRead = MaxDataBlockInRWFilePacket <= dataRest ? MaxDataBlockInRWFilePacket : dataRest;
                    var readFileRequest = new FSIO_ReadFile_Send();
                    readFileRequest.DriveIndex = file.DriveIndex;
                    readFileRequest.FileIndex = file.FileIndex;
                    readFileRequest.Offset = offset + DataReadIndex;
                    readFileRequest.DataSize = dataToRead;
                    var recived = FSIO.Sync.ReadFile(Target, readFileRequest, timeout);
                    ret = recived.Error;
                    if (ret == ErrorCode.ERR_OK)
                    {
                        // The index advances by the size the device reports, so a short reply is
                        // followed by a request for the remainder rather than being treated as an
                        // error.
                        DataReadIndex = DataReadIndex + recived.DataSize;
                        dataList.AddRange(recived.Data);
                        //continue reading chunks of data or even return if last chunk was written

                    }
                    else
                    {
                        NumberOfError++;
                        if (NumberOfError >= MaxEnabledErrors)
                        {
                            break; //max chance exceeded
                        }
                    }
                }
                // After giving up, data holds only the chunks read so far, along with the error of
                // the last attempt.
                data = dataList.ToArray();
            }
            else
            {
                ret = ErrorCode.ErrInvalidParameter;
            }
            lock (OpenedFileAccessLock)
            {
                OpenedFileInProcess.Remove(file);
            }
            return ret;
        }
        /// <summary>
        /// Creates file or folder instance on given Target
        /// </summary>
        /// <param name="parentPath">Folder where file is to be created</param>
        /// <param name="fileName"></param>
        /// <param name="fileSize">File size, set to 0 if created item is meant to be folder</param>
        /// <param name="fileVersion"></param>
        /// <param name="Attributes"></param>
        /// <param name="creationTime">invalid before 1970</param>
        /// <param name="createdFile"></param>
        /// <returns></returns>
        public ErrorCode CreateFile(string parentPath, string fileName, uint fileSize, ushort fileVersion, ushort Attributes, DateTime creationTime, out FSIOfileItem createdFile)
        {
            createdFile = null;

            FSIOfileItem parentFile;
            FSIOdriveItem parentdrive;
            lock (DriveAccessLock)
            {
                parentFile = FSIO_PathConverter.FindFile(Drive, parentPath);
                // When the path names only a drive, the file lookup finds nothing and the item is
                // created at the drive's top level.
                parentdrive = FSIO_PathConverter.FindDrive(Drive, parentPath);
            }

            var createFile = new FSIO_CreateFile_Send();
            createFile.creationTimestamp = TimeFunctions.ToSecondsSinceUnixEpoch(creationTime);
            if (parentFile != null && parentdrive != null)
            {
                createFile.DependedOnItem = true;
                createFile.DependenceIndex = parentFile.FileIndex;
                createFile.DriveIndex = parentdrive.DriveIndex;
                createFile.fileAtributes = Attributes;
                createFile.fileName = fileName;
                createFile.fileSize = fileSize;
                createFile.fileVersion = fileVersion;
            }
            else if (parentdrive != null)
            {
                createFile.DependedOnItem = false;
                createFile.DependenceIndex = 0;
                createFile.DriveIndex = parentdrive.DriveIndex;
                createFile.fileAtributes = Attributes;
                createFile.fileName = fileName;
                createFile.fileSize = fileSize;
                createFile.fileVersion = fileVersion;
            }
            else
            {
                return ErrorCode.ErrInvalidParameter;
            }
            var recive = FSIO.Sync.CreateFile(Target, createFile, timeout);
            if (recive.Error != ErrorCode.ERR_OK)
            {
                return recive.Error;
            }
            var newFile = new FsioFileListItem();
            newFile.FileExist = true;
            newFile.DriveIndex = recive.DriveIndex;
            newFile.FileIndex = recive.FileIndex;
            // A top-level item records its own index as its parent.
            newFile.DependedOnIndex = parentFile != null ? parentFile.FileIndex : recive.FileIndex;
            newFile.DependenceBelow = false;
            newFile.Attributes = Attributes;
            newFile.FileVersion = createFile.fileVersion;
            newFile.FileSize = createFile.fileSize;
            newFile.FileName = createFile.fileName;
            newFile.TimeStampOfCreation = TimeFunctions.ToSecondsSinceUnixEpoch(creationTime);
            createdFile = new FSIOfileItem(newFile);

            // The refresh result is ignored; ERR_OK reports only that the create succeeded, and
            // createdFile is built locally rather than taken from the refreshed list.
            UpdateFSIOdrivesAndFiles();

            return ErrorCode.ERR_OK;
        }
        /// <summary>
        /// Creates folder instance on given Target
        /// </summary>
        /// <param name="parentPath">Folder where file is to be created</param>
        /// <param name="folderName"></param>
        /// <param name="Attributes"></param>
        /// <param name="creationTime">invalid before 1970</param>
        /// <param name="createdFile"></param>
        /// <returns></returns>
        public ErrorCode CreateFolder(string parentPath, string folderName, ushort Attributes,DateTime creationTime, out FSIOfileItem createdFile)
        {
            // A size of zero is what makes the item a folder, since IsFolder tests only for zero
            // size.
            return CreateFile(parentPath, folderName, 0, 0, Attributes, creationTime, out createdFile);
        }
        /// <summary>
        /// Deletes file or even folder with all of its children
        /// </summary>
        /// <param name="path"></param>
        public ErrorCode DeleteFileOrFolder(string path)
        {
            FSIOfileItem file;
            lock (DriveAccessLock)
            {
                file = FSIO_PathConverter.FindFile(Drive, path);
            }
            return DeleteFileOrFolder(file);
        }
        /// <summary>
        /// Deletes file or even folder with all of its children
        /// </summary>
        /// <param name="file"></param>
        public ErrorCode DeleteFileOrFolder(FSIOfileItem file)
        {
            if(file == null)
            {
                return ErrorCode.ErrInvalidParameter;
            }

            FSIOdriveItem drive = null;
            lock (OpenedFileAccessLock)
            {
                foreach (var file_ in OpenedFileInProcess)
                {
                    if (file_.Equals(file))
                    {
                        return ErrorCode.ErrInUse;
                    }
                }
                // Open files must be closed before they can be deleted.
                for (int i = 0; i < OpenedFile.Count; i++)
                {
                    if (OpenedFile[i].Equals(file))
                    {
                        return ErrorCode.ErrOpened;
                    }
                }

                // The drive lock is taken inside the opened-file lock; keep this order everywhere
                // both are held.
                lock (DriveAccessLock)
                {
                    foreach (var drive_ in Drive)
                    {
                        if (drive_.DriveIndex == file.DriveIndex)
                        {
                            drive = drive_;
                        }
                    }
                    if (drive == null)
                    {
                        return ErrorCode.ErrInternalFailed;
                    }
                    // The count is re-read on every pass, but after RemoveAt the next item shifts
                    // into index j and is skipped.
                    for (int j = 0; j < drive.File.Count; j++)
                    {
                        if (drive.File[j].Equals(file))
                        {
                            drive.File.RemoveAt(j);
                        }
                    }
                }
            }
            var deleteFileRequest = new FSIO_DeleteFile_Send();
            deleteFileRequest.DriveIndex = file.DriveIndex;
            deleteFileRequest.FileIndex = file.FileIndex;
            var recived = FSIO.Sync.DeleteFile(Target, deleteFileRequest, timeout);

            if (recived.Error!= ErrorCode.ERR_OK)
            {
                // If the device refuses, the item is put back in the cached list, although the
                // refresh below rebuilds the list anyway.
                lock (DriveAccessLock)
                {
                    drive.File.Add(file);
                }
            }
            UpdateFSIOdrivesAndFiles();
            return recived.Error;
        }
        /// <summary>
        /// Formats drive
        /// </summary>
        /// <param name="drive"></param>
        public ErrorCode FormatDrive(FSIOdriveItem drive)
        {
            var formatCommand = new FSIO_FormatDrive_Send();
            formatCommand.DriveIndex = drive.DriveIndex;

            // Formatting one drive is given twice the normal timeout.
            var recived = FSIO.Sync.FormatDrive(Target, formatCommand, 2*timeout);
            return recived.Error;
        }
        /// <summary>
        /// Formats all drives in device
        /// </summary>
        public ErrorCode FormatAllDrives()
        {
            var formatCommand = new FSIO_FormatDrive_Send();
            // The value 0xFF as drive index is sent to request formatting every drive at once.
            formatCommand.DriveIndex = 0xFF;

            // Formatting all drives is given ten times the normal timeout.
            var recived = FSIO.Sync.FormatDrive(Target, formatCommand, 10*timeout);
            return recived.Error;
        }
    }
}
