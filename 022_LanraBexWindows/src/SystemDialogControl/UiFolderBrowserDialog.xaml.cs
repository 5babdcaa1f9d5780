/*
 * Folder-picker dialog that shows the computer's folders as a tree, records the chosen path, can
 * create new folders, and remembers the last path between uses. On Loaded it builds the tree model
 * and expands the root. It then creates the settings object and expands nodes toward the saved
 * path, and only after that attaches the selection handler. Selecting any node except the
 * "Mycomputer" root enables OK and new-folder and stores the node's Tag as the selected path. On
 * Unloaded that path is written back to the settings, which relies on Loaded having created them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MAXControls;
using WelneTro.WindowsAPI;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.SystemDialogControl.ComputerObject;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Interop;


namespace LanraBex.Windows.SystemDialogControl
{
    public partial class UiFolderBrowserDialog : BasePopupDialog
    {
        /// <summary>
        /// Created by Init when the window loads; the Unloaded handler writes to it, so it depends
        /// on Loaded having run first.
        /// </summary>
        private OpenFileDialogSetting m_openFileDialogSetting;
        /// <summary>
        /// Starts empty; selecting the root does not clear it, so it keeps the last real folder
        /// picked.
        /// </summary>
        string m_selectPath = string.Empty;

        public UiFolderBrowserDialog()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(UiFolderBrowserDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(UiFolderBrowserDialog_Unloaded);
        }

        void UiFolderBrowserDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            //set the last time directory.
            m_openFileDialogSetting.HistoryPath = m_selectPath;
            // Persists the path so the next dialog can reopen near it; if nothing was ever
            // selected, the empty string is saved.
            m_openFileDialogSetting.SaveSetting();
        }

        /// <summary>
        /// initilize controls.
        /// </summary>
        private void Init()
        {
            m_openFileDialogSetting = new OpenFileDialogSetting();

            InitDirtionaryPath();
        }

        /// <summary>
        /// Holds the last non-root selection whatever button closed the dialog, so callers should
        /// check DialogResult first.
        /// </summary>
        public string SelectedPath { get{ return m_selectPath; } }

        /// <summary>
        /// Filled by InitDirtionaryPath with the parent of the saved history path before the tree
        /// is expanded toward it.
        /// </summary>
        public string InitDirectory { get; set; }

        void UiFolderBrowserDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ComputerFolderModel result = ComputerFolderModel.CreateTestModel();
            // The model must be assigned before Nodes is read, since the root node comes from it.
            _treeList.Model = result;

            if (_treeList.Nodes[0]!=null)
            {
                _treeList.Nodes[0].IsExpanded = true;
            }
            // Runs after the model is set because InitDirtionaryPath walks _treeList.Nodes to
            // expand the history path.
            Init();

            _treeList.SelectionChanged += new SelectionChangedEventHandler(_treeList_SelectionChanged);
        }

        void _treeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection has no added item and leaves the buttons and
            // path unchanged.
            if (e.AddedItems.Count < 1)
            {
                return;
            }

            TreeNode node = e.AddedItems[0] as TreeNode;
            if (node!=null)
            {
                // The root's Tag is the marker "Mycomputer", not a folder, so OK and new-folder
                // are disabled for it; any other Tag's string form is taken as a path.
                if (node.Tag.ToString().Equals("Mycomputer"))
                {
                    btnOK.IsEnabled = false;
                    btnBuildFolder.IsEnabled = false;
                }
                else
                {
                    btnOK.IsEnabled = true;
                    btnBuildFolder.IsEnabled = true;
                    m_selectPath = node.Tag.ToString();
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first item whose Path equals pathName exactly,
        /// checking an item before its children, or null if none match.
        /// </summary>
        private LanraBex.Windows.SystemDialogControl.ComputerObject.HDD GetSelectedHDD(ObservableCollection<LanraBex.Windows.SystemDialogControl.ComputerObject.HDD> HddCollection, string pathName)
        {
            foreach (LanraBex.Windows.SystemDialogControl.ComputerObject.HDD item in HddCollection)
            {
                if (item.Path.Equals(pathName))
                {
                    return item;
                }
                else if (item.Children.Count>0)
                {
                    LanraBex.Windows.SystemDialogControl.ComputerObject.HDD childItem = GetSelectedHDD(item.Children, pathName);
                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }

            return null;
        }

        private void InitDirtionaryPath()
        {
            // Directory.Exists is false for a null or empty path, so a first run leaves the tree
            // unexpanded.
            if (Directory.Exists(m_openFileDialogSetting.HistoryPath))
            {
                FileInfo file = new FileInfo(m_openFileDialogSetting.HistoryPath);
                // DirectoryName gives the parent folder, e.g. C:\Data\Logs yields C:\Data; for a
                // drive root such as C:\ it is null, which the next check skips.
                InitDirectory = file.DirectoryName;

                if (!string.IsNullOrEmpty(InitDirectory))
                {
                    if (_treeList.Nodes.Count > 0)
                    {
                        ExpandTreeNode(_treeList.Nodes[0], InitDirectory);
                    }
                }
            }
        }

        private void ExpandTreeNode(TreeNode node, string dirName)
        {
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode nodeChild in node.Nodes)
                {
                    // Uses substring matching, so a child tagged C:\Data also matches C:\Data2\x;
                    // every matching sibling is expanded and searched in turn.
                    if (dirName.Contains(nodeChild.Tag.ToString()))
                    {
                        nodeChild.IsExpanded = true;
                        ExpandTreeNode(nodeChild, dirName);
                    }
                }
            }
        }

        private void btnBuildFolder_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a node is selected and already expanded, so the new child
            // lands in a visible list.
            if (_treeList.SelectedNode == null)
            {
                return;
            }
            else if (!_treeList.SelectedNode.IsExpanded)
            {
                return;
            }

            // Only nodes whose Tag is an HDD can receive a new folder; the Tag's string form is
            // used as the parent path.
            LanraBex.Windows.SystemDialogControl.ComputerObject.HDD hdd = _treeList.SelectedNode.Tag as LanraBex.Windows.SystemDialogControl.ComputerObject.HDD;
            if (hdd != null)
            {
                LanraBex.Windows.SystemDialogControl.ComputerObject.HDD hddNew = new LanraBex.Windows.SystemDialogControl.ComputerObject.HDD();
                ImageSource LargeIcon, SmallIcon;
                LanraBex.Windows.ImageHelper.GetDirectoryIcon(out LargeIcon, out SmallIcon, IconTypeIndex.DIRECTORY_CLOSE);

                string folderName = NewDirName(_treeList.SelectedNode.Tag.ToString());
                hddNew.ShortName =folderName;
                string fullPathName = System.IO.Path.Combine(_treeList.SelectedNode.Tag.ToString(), folderName);

                // An existing folder with that name is reused; if creation fails for I/O or
                // permission reasons, the tree is left unchanged.
                if (!Directory.Exists(fullPathName))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(fullPathName);
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return;
                    }
                }

                hddNew.Path = fullPathName;
                hddNew.LargeIcon = LargeIcon;
                hddNew.SmallIcon = SmallIcon;
                hddNew.IsEditable = true;

                // Adding to the parent HDD's Children is what shows the new folder under the
                // selected node.
                hdd.Children.Add(hddNew);
            }
        }

        private void AddChildren(LanraBex.Windows.SystemDialogControl.ComputerObject.HDD parent, LanraBex.Windows.SystemDialogControl.ComputerObject.HDD child)
        {
            ITreeModel model = _treeList.Model;
        }

        /// <summary>
        /// Starts from the localized base name and, if it is taken, tries "name (1)", "name (2)"
        /// and so on; e.g. with Folder and Folder (1) present it returns Folder (2). Only the name
        /// is returned, not the full path.
        /// </summary>
        private string  NewDirName(string path)
        {
            string folderName = MultiLanguageHelper.GetMultiLanguage("UiFolderBrowserDialog.BuildFolder", this);
            if (System.IO.Directory.Exists(path + "\\" + folderName))
            {
                int n = 1;
                while (Directory.Exists(string.Format("{2}\\{0} ({1})", folderName, n.ToString(), path)))
                {
                    n = n + 1;
                }

                folderName = string.Format("{0} ({1})", folderName, n.ToString());
             
            }

            return folderName;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Windows.DialogResult.OK;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = Windows.DialogResult.Cancel;
        }
    }
}
