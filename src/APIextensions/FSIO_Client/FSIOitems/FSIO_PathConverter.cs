/*
 * Converts between backslash-separated path strings and flat per-drive file lists, where each
 * FSIOfileItem points to its parent through DependedOnIndex. A top-level entry has DependedOnIndex
 * equal to its own FileIndex. FindFile and FindDrive split a path such as "C:\docs\a.txt" into a
 * drive name and name segments, and FindFile then matches a file by climbing parent links. GetPath
 * climbs the same links from a file to build the string back. GetFileSystemTree turns the lists
 * into nested FSIOtreeItem nodes under a root for the target, and entries with FileExist false are
 * skipped in every file lookup and in the tree.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems.FSIOtree;
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.APIextensions.FSIO_Client.FSIOitems
{
    public static class FSIO_PathConverter
    {
        /// <summary>
        /// Returns file by name path
        /// </summary>
        /// <param name="driveList"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static FSIOfileItem FindFile(List<FSIOdriveItem> driveList, string path)
        {
            if (driveList == null || path == null) return null;

            // For "C:\docs\a.txt" the split gives ["C:", "docs", "a.txt"]; only the first segment
            // is cut at its colon, leaving "C" to compare with drive names.
            string[] pathArr = path.Split('\\');
            if (pathArr.Length > 0)
            {
                var disk = pathArr[0].Split(':');
                pathArr[0] = disk[0]; // remove colon
            }
            else
            {
                return null;
            }

            // select drive
            FSIOdriveItem sDrive = null;
            // There is no break, so when several drives share a name the last one wins; names are
            // compared with ordinal, case-sensitive string equality.
            foreach (FSIOdriveItem drive in driveList)
            {
                if (drive.Name == pathArr[0])
                {
                    sDrive = drive;
                }
            }

            if (sDrive == null) return null;

            // prepare candidates which has same name as wanted file
            List<FSIOfileItem> wantedFiles = new List<FSIOfileItem>();
            // Candidates are existing entries anywhere on the drive whose name equals the last
            // segment; the parent climb below picks the one whose folders match the path.
            foreach (FSIOfileItem file in sDrive.File)
            {
                if (file.Name == pathArr[pathArr.Length - 1] && file.FileExist)
                {
                    wantedFiles.Add(file);
                }
            }

            // return null when no candidate
            FSIOfileItem wantedFile = null;

            // parentIndex is the segment index of the expected parent. It is -1 for a bare drive
            // such as "C:", which returns null, 0 for a file directly under the drive, and at
            // least 1 when folders lie between.
            var parentIndex = pathArr.Length - 2;

            if (parentIndex < 0)
            {
                wantedFile = null;
            }
            else if (parentIndex == 0)
            {
                // Two elements mean the file sits directly under the drive, so only a top-level
                // name match is taken.
                foreach (FSIOfileItem candidate in wantedFiles)
                {
                    if (candidate.FileIndex == candidate.DependedOnIndex)
                    {
                        wantedFile = candidate;
                        break;
                    }
                }
            }
            else
            {
                // Each candidate climbs one parent per matched segment, from pathArr[Length-2]
                // down to pathArr[1]. A top-level candidate fails the FileIndex != DependedOnIndex
                // test, so it never matches a path with folders.
                foreach (FSIOfileItem candidate in wantedFiles)
                {
                    // Reset for each candidate because the previous candidate's climb may have
                    // decremented it.
                    parentIndex = pathArr.Length - 2;
                    var parentFile = candidate;
                    for (int i = 0; i < sDrive.File.Count; i++)
                    {
                        if (sDrive.File[i].FileExist &&
                            sDrive.File[i].FileIndex == parentFile.DependedOnIndex &&
                            parentFile.FileIndex != parentFile.DependedOnIndex &&
                            sDrive.File[i].Name == pathArr[parentIndex])
                        {
                            parentFile = sDrive.File[i];
                            // Setting i to -1 restarts the scan at index 0 after the loop
                            // increment, since the next parent can sit anywhere in the list.
                            i = -1;

                            // At index 1 the top path folder has matched; the whole chain
                            // agrees with the path only when that folder is at the drive's top.
                            if (parentIndex == 1)
                            {
                                if (parentFile.FileIndex == parentFile.DependedOnIndex)
                                    wantedFile = candidate;
                                break;
                            }
                            parentIndex--;
                        }
                    }

                    // When a level fails to match, the scan ends without setting wantedFile and
                    // the next candidate is tried, so the first candidate whose whole chain
                    // matches is returned.
                    if (wantedFile != null)
                    {
                        break;
                    }
                }
            }

            return wantedFile;
        }

        /// <summary>
        /// Parses the path and selects the drive the same way FindFile does, choosing the last
        /// drive whose name matches, and returns it or null. The segments after the drive are not
        /// checked.
        /// </summary>
        public static FSIOdriveItem FindDrive(List<FSIOdriveItem> driveList, string path)
        {
            if (driveList == null || path == null) return null;

            string[] pathArr = path.Split('\\');
            if (pathArr.Length > 0)
            {
                var disk = pathArr[0].Split(':');
                pathArr[0] = disk[0]; // remove colon
            }
            else
            {
                return null;
            }

            // select drive
            FSIOdriveItem sDrive = null;
            foreach (FSIOdriveItem drive in driveList)
            {
                if (drive.Name == pathArr[0])
                {
                    sDrive = drive;
                }
            }

            return sDrive;
        }

        /// <summary>
        /// Returns path from given file
        /// </summary>
        /// <param name="driveList"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetPath(List<FSIOdriveItem> driveList, FSIOfileItem file)
        {
            if (driveList == null || file == null) return null;

            // find drive
            FSIOdriveItem sDrive = null;
            // Drives are matched by DriveIndex here, not by name, and the first match is used.
            foreach (FSIOdriveItem drive in driveList)
            {
                if (drive.DriveIndex == file.DriveIndex)
                {
                    sDrive = drive;
                    break;
                }
            }

            if (sDrive == null) return null;

            // check whether is file correct
            FSIOfileItem startFile = null;
            foreach (FSIOfileItem file1 in sDrive.File)
            {
                // The file must be an entry of that drive's list as judged by FSIOfileItem.Equals,
                // and it must exist; otherwise null is returned.
                if (file1.Equals(file))
                {
                    startFile = file;
                    break;
                }
            }

            if (startFile == null) return null;

            // not exist file
            if (!startFile.FileExist) return null;

            // get path
            List<FSIOfileItem> fileList = new List<FSIOfileItem>();
            fileList.Add(startFile);
            var parentFile = startFile;

            // Climbs from the file to the top, restarting the scan at index 0 after each parent is
            // found. If no existing parent matches, the loop ends and the path is built from the
            // names collected so far.
            for (int i = 0; i < sDrive.File.Count; i++)
            {
                if (sDrive.File[i].FileIndex == parentFile.DependedOnIndex &&
                    parentFile.DependedOnIndex != parentFile.FileIndex &&
                    sDrive.File[i].FileExist)
                {
                    parentFile = sDrive.File[i];
                    i = -1;

                    // probably i find the same folder or another file in back process - disable overlap
                    var alreadyListed = false;
                    foreach (FSIOfileItem file1 in fileList)
                    {
                        if (file1.Equals(parentFile))
                        {
                            alreadyListed = true;
                        }
                    }
                    if (!alreadyListed)
                    {
                        fileList.Add(parentFile);
                    }
                    else
                    {
                        // A parent already in the chain means the links form a cycle, which would
                        // otherwise restart the scan forever.
                        return null; // protection ...
                    }

                    if (parentFile.FileIndex == parentFile.DependedOnIndex)
                    {
                        break;
                    }
                }
            }

            // combine path
            string combinePath = sDrive.Name + ":" + "\\";
            // fileList runs from the file upward, so it is read backward. For example, the chain
            // [a.txt, docs] on drive "C" gives "C:\docs\a.txt".
            for (int i = fileList.Count - 1; i >= 0; i--)
            {
                if (i == 0)
                {
                    combinePath += fileList[i].Name;
                }
                else
                {
                    combinePath += fileList[i].Name + "\\";
                }
            }

            return combinePath;
        }

        /// <summary>
        /// Returns null for a null target or drive list. Otherwise it returns one root node with
        /// one child node per drive, each holding that drive's files as nested nodes.
        /// </summary>
        public static FSIOtreeItem GetFileSystemTree(CommTarget target, List<FSIOdriveItem> driveList)
        {
            if (target == null || driveList == null) return null;

            FSIOtreeItem tree = new FSIOtreeItem(new FSIOrootItem(target));

            foreach (FSIOdriveItem drive in driveList)
            {
                FSIOtreeItem t = new FSIOtreeItem(drive);
                var items = GetFilesTree(drive.File);
                t.Child.AddRange(items);
                tree.Child.Add(t);
            }

            return tree;
        }
        /// <summary>
        /// Builds nested nodes for one drive's flat file list and returns only its existing
        /// top-level entries; every deeper entry stays reachable through Child lists.
        /// </summary>
        private static List<FSIOtreeItem> GetFilesTree(List<FSIOfileItem> fileList)
        {
            List<FSIOtreeItem> tree = new List<FSIOtreeItem>();

            // create first drive tree
            foreach (var file in fileList)
            {
                tree.Add(new FSIOtreeItem(file));
            }

            //create hierarchy - first step
            foreach (var mainItem in tree)
            {
                // Each existing non-top-level node is added to the Child list of every existing
                // node whose FileIndex equals its DependedOnIndex. Nodes are shared by reference,
                // so the order of attachment does not matter.
                var mainFile = mainItem.item as FSIOfileItem;
                if (mainFile != null)
                {
                    for (var i = 0; i < fileList.Count; i++)
                    {
                        // tree and fileList have the same length at this point, so i indexes both
                        // lists.
                        var item = tree[i].item as FSIOfileItem;

                        if (item != null &&
                            item.FileIndex == mainFile.DependedOnIndex &&
                            mainFile.FileIndex != mainFile.DependedOnIndex &&
                            item.FileExist &&
                            mainFile.FileExist)
                        {
                            tree[i].Child.Add(mainItem);
                        }
                    }
                }
            }

            //create hierarchy - second step (remove)
            for (int i = tree.Count - 1; i >= 0; i--)
            {
                // Walks backward so RemoveAt does not shift entries still to be visited, and
                // removed nodes stay reachable through their parents. With docs (FileIndex 1,
                // DependedOnIndex 1) and a.txt (2, 1), a.txt is first put under docs and then
                // dropped here, leaving only docs at the top.
                var item = tree[i].item as FSIOfileItem;
                if (item != null)
                {
                    if (item.FileIndex != item.DependedOnIndex || !item.FileExist)
                    {
                        tree.RemoveAt(i);
                    }
                }
            }

            return tree;
        }
    }
}
