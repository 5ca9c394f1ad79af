/*
 * Wraps an FSIOitem as a tree node with a list of child nodes and derives the node kind from the
 * wrapped item's runtime type.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems.FSIOtree
{
    public enum FSIOtreeItemType
    {
        Root,
        Drive,
        Folder,
        File
    }

    public class FSIOtreeItem
    {
        public FSIOtreeItemType ItemType
        {
            get
            {
                // Checked in the order root, drive, file; a file item with IsFolder reports
                // Folder. Any other item, including null, falls through to Root.
                FSIOrootItem rootItemCheck = item as FSIOrootItem;
                FSIOdriveItem driveItemCheck = item as FSIOdriveItem;
                FSIOfileItem fileItemCheck = item as FSIOfileItem;

                if (rootItemCheck != null)
                {
                    return FSIOtreeItemType.Root;
                }
                
                if (driveItemCheck != null)
                {
                    return FSIOtreeItemType.Drive;
                }
                else if (fileItemCheck != null)
                {
                    if (fileItemCheck.IsFolder)
                    {
                        return FSIOtreeItemType.Folder;
                    }
                    return FSIOtreeItemType.File;
                }

                return FSIOtreeItemType.Root;
            }
        }

        /// <summary>
        /// Reads through to the wrapped item, so item must be non-null when Name is read.
        /// </summary>
        public string Name
        {
            get
            {
                return item.Name;
            }
        }

        /// <summary>
        /// Child nodes are held by reference, so one node can appear in several lists.
        /// </summary>
        public List<FSIOtreeItem> Child;
        public FSIOitem item;

        public FSIOtreeItem(FSIOitem item)
        {
            this.item = item;
            Child = new List<FSIOtreeItem>();
        }
    }
}
