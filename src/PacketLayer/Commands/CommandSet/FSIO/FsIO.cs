using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{
    //  unit: - Attributes

    // setup for 8 drives - bit set
    // Read-Only  bit set as 1
    // Archive    bit set as 0
    // System     bit set as 0
    // Hidden     bit set as 0
    // Directory  bit set as 1
    // Volume     bit set as 0
    // Reserved   bit set as 0
    // ......
    // not used   bit set as 0


    public struct FsioDriveListItem
    {
        public byte DriveIndex;
        public UInt32 DriveSize;
        public string DriveName;
        public UInt32 AllocationTableSize;
    }

    /// <summary>
    /// Files form a chain inside one drive: FileIndex is the entry's position and DependedOnIndex
    /// points to its parent; an entry pointing to itself is a top-level item.
    /// </summary>
    public struct FsioFileListItem
    {
        public bool FileExist; // pointer
        public byte DriveIndex;
        public UInt16 FileIndex; // position in drive chain - able to find file
        public UInt16 DependedOnIndex; // position of parent file - able to find file
        public bool DependenceBelow; // mark that file is only dependable active in case active file under
        public UInt16 Attributes; // only folder
        public UInt16 FileVersion; // custom version
        public UInt32 FileSize;
        public string FileName;
        public UInt32 TimeStampOfCreation; // same mechanism as in windows systems (in headers can be different value)

    }

}
