/*
 * Holds client-side records of drives and files, filled from the FsioDriveListItem and
 * FsioFileListItem entries the device returns and sharing a Name field through FSIOitem.
 * FSIOclient builds a fresh FSIOdriveItem for each listed drive and adds its FSIOfileItem entries
 * to File. FSIOfileItem compares by value, so a separately built instance with the same fields
 * matches an entry in the drive or opened-file lists.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO;
using System;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems
{
    public class FSIOdriveItem:FSIOitem
    {
        //FsioDriveListItem
        public List<FSIOfileItem> File;
        public DateTime TimeOfLastFileListUpdate;
        public byte DriveIndex;
        public UInt32 DriveSize;
        /// <summary>
        /// Stays ErrNotAvailable until a file list is read for this drive; FSIOclient sets it to
        /// ERR_OK only after a successful read.
        /// </summary>
        public ErrorCode FileListError = ErrorCode.ErrNotAvailable;
        public UInt32 AllocationTableSize;

        public FSIOdriveItem(byte driveIndex, uint driveSize, string driveName, uint allocationTableSize)
        {
            // Starts empty; FSIOclient fills it after reading the drive's file list.
            File = new List<FSIOfileItem>();
            DriveIndex = driveIndex;
            DriveSize = driveSize;
            Name = driveName;
            AllocationTableSize = allocationTableSize;
        }
        public FSIOdriveItem(FsioDriveListItem drive)
        {
            File = new List<FSIOfileItem>();
            DriveIndex = drive.DriveIndex;
            DriveSize = drive.DriveSize;
            Name = drive.DriveName;
            AllocationTableSize = drive.AllocationTableSize;
        }
    }

    public class FSIOfileItem:FSIOitem
    {
        //FsioFileListItem
        public bool FileExist;
        public byte DriveIndex;
        public ushort FileIndex;
        public ushort DependedOnIndex;
        public bool DependenceBelow;
        public ushort Attributes;
        public ushort FileVersion;
        public UInt32 FileSize;
        /// <summary>
        /// FSIOclient.CreateFile fills this with seconds since the Unix epoch.
        /// </summary>
        public UInt32 TimeStampOfCreation;

        public FSIOfileItem()
        {
            // Yields an item with FileExist false and size 0, so IsFolder is true.
            FileExist = false;
            DriveIndex = 0;
            FileIndex = 0;
            DependedOnIndex = 0;
            DependenceBelow = false;
            Attributes = 0;
            FileVersion = 0;
            FileSize = 0;
            Name = "";
            TimeStampOfCreation = 0;
        }
        public FSIOfileItem(FsioFileListItem file)
        {
            FileExist = file.FileExist;
            DriveIndex = file.DriveIndex;
            FileIndex = file.FileIndex;
            DependedOnIndex = file.DependedOnIndex;
            DependenceBelow = file.DependenceBelow;
            Attributes = file.Attributes;
            FileVersion = file.FileVersion;
            FileSize = file.FileSize;
            Name = file.FileName;
            TimeStampOfCreation = file.TimeStampOfCreation;
        }

        /// <summary>
        /// Only the size decides this: FileSize 0 gives true, so an empty file also counts as a
        /// folder, and FileOpen refuses it.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                if(FileSize>0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Name is not compared, so two items with the same indices and metadata but different
        /// names are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var file = obj as FSIOfileItem;

            if (file == null)
            {
                return false;
            }

            if (FileExist == file.FileExist && DriveIndex == file.DriveIndex &&
                FileIndex == file.FileIndex && DependedOnIndex == file.DependedOnIndex &&
                DependenceBelow == file.DependenceBelow && Attributes == file.Attributes &&
                FileVersion == file.FileVersion && FileSize == file.FileSize &&
                TimeStampOfCreation == file.TimeStampOfCreation)
            {
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Mixes the same fields as Equals, so equal items get equal hashes. IsFolder adds
            // nothing new because it comes from FileSize, and Name stays out, matching Equals.
            var hashCode = 1955649493;
            hashCode = hashCode * -1521134295 + FileExist.GetHashCode();
            hashCode = hashCode * -1521134295 + DriveIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + FileIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + DependedOnIndex.GetHashCode();
            hashCode = hashCode * -1521134295 + DependenceBelow.GetHashCode();
            hashCode = hashCode * -1521134295 + Attributes.GetHashCode();
            hashCode = hashCode * -1521134295 + FileVersion.GetHashCode();
            hashCode = hashCode * -1521134295 + FileSize.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeStampOfCreation.GetHashCode();
            hashCode = hashCode * -1521134295 + IsFolder.GetHashCode();
            return hashCode;
        }
    }

    public class FSIOitem
    {
        public String Name="";

        public FSIOitem()
        {

        }
    }
}
