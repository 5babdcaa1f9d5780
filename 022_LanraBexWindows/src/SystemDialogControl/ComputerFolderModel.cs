/*
 * Supplies folder nodes to a tree control through ITreeModel, building a small fixed top level and
 * expanding real folders on demand. CreateTestModel places Desktop under the root with My Computer
 * and My Documents beneath it. GetChildren then fills a node's Children when asked, listing fixed
 * drives for the "Mycomputer" marker path and non-hidden subfolders for any other path, while
 * HasChildren separately answers whether a node should offer expansion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using MAXControls;
using WelneTro.WindowsAPI;
using LanraBex.Windows.SystemDialogControl.ComputerObject;
using WelneTro.Utility.MultiLanguage;


namespace LanraBex.Windows.SystemDialogControl
{
    public class ComputerFolderModel : ITreeModel
    {
        /// <summary>
        /// Builds the fixed start of the tree: root, then Desktop, then My Computer and My
        /// Documents as Desktop's children, each with icons from ImageHelper and a localized
        /// display name.
        /// </summary>
        public static ComputerFolderModel CreateTestModel()
        {
            ComputerFolderModel rootModel = new ComputerFolderModel();
            ImageSource smallIcon;
            ImageSource largeIcon;

            ImageHelper.GetDirectoryIcon(out largeIcon, out smallIcon, IconTypeIndex.Desktop);
            HDD desktopObject = new HDD();
            desktopObject.ShortName = MultiLanguageHelper.GetMultiLanguage("ComputerFolderModel.DeskTop", typeof(ComputerFolderModel));
            desktopObject.Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            desktopObject.LargeIcon = largeIcon;
            desktopObject.SmallIcon = smallIcon;
            rootModel.Root.Children.Add(desktopObject);

            ImageHelper.GetDirectoryIcon(out largeIcon, out smallIcon, IconTypeIndex.MyComputer);
            HDD computerObject = new HDD();
            computerObject.ShortName = MultiLanguageHelper.GetMultiLanguage("ComputerFolderModel.MyComputer", typeof(ComputerFolderModel));
            // A marker rather than a real folder path; GetChildren and HasChildren compare against
            // this exact, case-sensitive string to list drives instead of subfolders.
            computerObject.Path = "Mycomputer";
            computerObject.LargeIcon = largeIcon;
            computerObject.SmallIcon = smallIcon;
            desktopObject.Children.Add(computerObject);

            ImageHelper.GetDirectoryIcon(out largeIcon, out smallIcon, IconTypeIndex.Folder);
            HDD documentObject = new HDD();
            documentObject.ShortName = MultiLanguageHelper.GetMultiLanguage("ComputerFolderModel.MyDocument", typeof(ComputerFolderModel));
            documentObject.Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            documentObject.LargeIcon = largeIcon;
            documentObject.SmallIcon = smallIcon;
            desktopObject.Children.Add(documentObject);

            return rootModel;
        }

        public HDD Root
        {
            get;
            private set;
        }

        public ComputerFolderModel()
        {
            Root = new HDD();
        }
     
        #region ITreeModel member
        /// <summary>
        /// Appends new nodes to the parent's existing Children and returns that same collection, so
        /// the Desktop node ends up with its preset My Computer and My Documents entries followed
        /// by its real subfolders, and each further call for a node appends the entries again.
        /// </summary>
        public System.Collections.IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                parent = Root;
            }

            HDD folder = parent as HDD;
            // A node with an empty path gets nothing added, and its existing children are returned
            // as they are.
            if (folder.Path.Length > 0)
            {
                if (folder.Path.Equals("Mycomputer"))
                {
                    DriveInfo[] driveInfos = DriveInfo.GetDrives();
                    foreach (DriveInfo info in driveInfos)
                    {
                        // Only fixed drives are listed; removable, network and optical drives are
                        // left out, and each node's path is the drive's root directory.
                        if (info.DriveType == DriveType.Fixed)
                        {
                            ImageSource smallIcon;
                            ImageSource largeIcon;

                            ImageHelper.GetDirectoryIcon(out largeIcon, out smallIcon, IconTypeIndex.Drive);
                            HDD newModel = new HDD();
                            newModel.ShortName = info.Name;
                            newModel.Path = info.RootDirectory.FullName;
                            newModel.LargeIcon = largeIcon;
                            newModel.SmallIcon = smallIcon;
                            folder.Children.Add(newModel);
                        }  
                    }
                }
                else
                {
                    ImageSource smallIcon;
                    ImageSource largeIcon;
                    // The folder icon is fetched once and the same image objects are shared by
                    // every subfolder node created below.
                    ImageHelper.GetDirectoryIcon(out largeIcon, out smallIcon, IconTypeIndex.Folder);
                    DirectoryInfo dir = new DirectoryInfo(folder.Path);
                    // GetDirectories throws if the folder is missing or access is denied; such a
                    // folder is then treated as empty.
                    DirectoryInfo[] dirs;
                    try
                    {
                        dirs = dir.GetDirectories();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        dirs = new DirectoryInfo[0];
                    }
                    catch (IOException)
                    {
                        dirs = new DirectoryInfo[0];
                    }
                    foreach (DirectoryInfo subDir in dirs)
                    {
                        // Hidden subfolders are not shown.
                        if ((subDir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            HDD newModel = new HDD();
                            newModel.ShortName = subDir.Name;
                            newModel.Path = subDir.FullName;
                            newModel.LargeIcon = largeIcon;
                            newModel.SmallIcon = smallIcon;
                            folder.Children.Add(newModel);
                        }
                    }

                }
            }

            return folder.Children;
        }

        /// <summary>
        /// Returns true for the "Mycomputer" marker without looking at drives, and otherwise true
        /// only when the folder exists and has at least one subfolder; hidden subfolders count here
        /// although GetChildren skips them, and a folder that cannot be read reports false.
        /// </summary>
        public bool HasChildren(object parent)
        {
            bool hasChild = false;
            HDD folder = parent as HDD;
            if (folder.Path != null && folder.Path.Length > 0)
            {
                if (folder.Path.Equals("Mycomputer"))
                {
                    hasChild = true;
                }
                else
                {
                    if (Directory.Exists(folder.Path))
                    {
                        try
                        {
                            if (Directory.GetDirectories(folder.Path).Length > 0)
                            {
                                hasChild = true;
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }

            return hasChild;
        }
        #endregion
    }
}
