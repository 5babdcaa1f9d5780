using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using LanraBex.Windows.SystemDialogControl.ComputerObject;

namespace LanraBex.Windows.SystemDialogControl
{
    /// <summary>
    /// 文件对话框中的文件列表：列出工作目录下的子目录和符合过滤条件的文件，
    /// 可按大图标、小图标或详细信息方式显示
    /// </summary>
    public class FileSystemViewer : UserControl
    {
        private ListView m_listView;
        private ObservableCollection<NameObject> m_nameObjects = new ObservableCollection<NameObject>();
        private FileInfoView m_view = FileInfoView.Detail;
        private string m_filter = "*.*";
        private string m_workingDirectory = "";

        private ImageSource m_folderLargeIcon;
        private ImageSource m_folderSmallIcon;
        private ImageSource m_fileLargeIcon;
        private ImageSource m_fileSmallIcon;

        /// <summary>
        /// 选中的对象改变
        /// </summary>
        public event EventHandler<EventArgs> SelectedNameObjectChanged;

        /// <summary>
        /// 双击对象
        /// </summary>
        public event EventHandler<EventArgs> NameObjectDoubleClick;

        public FileSystemViewer()
        {
            ImageHelper.GetDirectoryIcon(out m_folderLargeIcon, out m_folderSmallIcon, IconTypeIndex.SHIL_LARGE_FOLDER);
            ImageHelper.GetDirectoryIcon(out m_fileLargeIcon, out m_fileSmallIcon, IconTypeIndex.SHIL_LARGE_FILE);

            m_listView = new ListView();
            m_listView.SelectionMode = SelectionMode.Single;
            m_listView.ItemsSource = m_nameObjects;
            m_listView.SelectionChanged += (sender, e) =>
            {
                if (SelectedNameObjectChanged != null)
                {
                    SelectedNameObjectChanged(this, EventArgs.Empty);
                }
            };
            m_listView.MouseDoubleClick += (sender, e) =>
            {
                // 只响应双击列表项，双击空白处不算
                DependencyObject source = e.OriginalSource as DependencyObject;
                while (source != null && !(source is ListViewItem))
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                if (source != null && NameObjectDoubleClick != null)
                {
                    NameObjectDoubleClick(this, EventArgs.Empty);
                }
            };
            m_listView.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter && SelectedNameObject != null && NameObjectDoubleClick != null)
                {
                    NameObjectDoubleClick(this, EventArgs.Empty);
                }
            };
            this.Content = m_listView;
            ApplyView();
        }

        /// <summary>
        /// 显示方式
        /// </summary>
        public FileInfoView View
        {
            get { return m_view; }
            set
            {
                m_view = value;
                ApplyView();
            }
        }

        /// <summary>
        /// 文件过滤条件，如 "*.jpg" 或 "*.jpg;*.png"
        /// </summary>
        public string Filter
        {
            get { return m_filter; }
            set
            {
                m_filter = string.IsNullOrEmpty(value) ? "*.*" : value;
                Refresh();
            }
        }

        /// <summary>
        /// 当前显示的目录
        /// </summary>
        public string WorkingDirectory
        {
            get { return m_workingDirectory; }
            set
            {
                m_workingDirectory = value ?? "";
                Refresh();
            }
        }

        /// <summary>
        /// 选中的对象
        /// </summary>
        public NameObject SelectedNameObject
        {
            get { return m_listView.SelectedItem as NameObject; }
        }

        /// <summary>
        /// 重新列出工作目录的内容：先目录（不含隐藏目录），后符合过滤条件的文件
        /// </summary>
        public void Refresh()
        {
            m_nameObjects.Clear();
            if (!Directory.Exists(m_workingDirectory))
            {
                return;
            }
            DirectoryInfo directory = new DirectoryInfo(m_workingDirectory);
            try
            {
                foreach (DirectoryInfo subDir in directory.GetDirectories())
                {
                    if ((subDir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        m_nameObjects.Add(new FolderObject() { ShortName = subDir.Name, Path = subDir.FullName, LargeIcon = m_folderLargeIcon, SmallIcon = m_folderSmallIcon });
                    }
                }

                List<string> added = new List<string>();
                foreach (string pattern in m_filter.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (FileInfo file in directory.GetFiles(pattern.Trim()))
                    {
                        if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && !added.Contains(file.FullName))
                        {
                            added.Add(file.FullName);
                            m_nameObjects.Add(new FileObject() { ShortName = file.Name, Path = file.FullName, LargeIcon = m_fileLargeIcon, SmallIcon = m_fileSmallIcon });
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // 无权访问的目录显示为空
            }
            catch (IOException)
            {
            }
        }

        private void ApplyView()
        {
            const string ns = "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" ";
            switch (m_view)
            {
                case FileInfoView.LargeIcon:
                    m_listView.View = null;
                    ScrollViewer.SetHorizontalScrollBarVisibility(m_listView, ScrollBarVisibility.Disabled);
                    m_listView.ItemsPanel = (ItemsPanelTemplate)XamlReader.Parse("<ItemsPanelTemplate " + ns + "><WrapPanel Orientation=\"Horizontal\" /></ItemsPanelTemplate>");
                    m_listView.ItemTemplate = (DataTemplate)XamlReader.Parse("<DataTemplate " + ns + "><StackPanel Width=\"80\" Margin=\"4\">"
                        + "<Image Source=\"{Binding LargeIcon}\" Width=\"32\" Height=\"32\" />"
                        + "<TextBlock Text=\"{Binding ShortName}\" TextAlignment=\"Center\" TextWrapping=\"Wrap\" /></StackPanel></DataTemplate>");
                    break;
                case FileInfoView.SmallIcon:
                    m_listView.View = null;
                    ScrollViewer.SetHorizontalScrollBarVisibility(m_listView, ScrollBarVisibility.Auto);
                    ScrollViewer.SetVerticalScrollBarVisibility(m_listView, ScrollBarVisibility.Disabled);
                    m_listView.ItemsPanel = (ItemsPanelTemplate)XamlReader.Parse("<ItemsPanelTemplate " + ns + "><WrapPanel Orientation=\"Vertical\" /></ItemsPanelTemplate>");
                    m_listView.ItemTemplate = (DataTemplate)XamlReader.Parse("<DataTemplate " + ns + "><StackPanel Orientation=\"Horizontal\" Margin=\"2\" MinWidth=\"150\">"
                        + "<Image Source=\"{Binding SmallIcon}\" Width=\"16\" Height=\"16\" Margin=\"0,0,4,0\" />"
                        + "<TextBlock Text=\"{Binding ShortName}\" /></StackPanel></DataTemplate>");
                    break;
                default:
                    ScrollViewer.SetHorizontalScrollBarVisibility(m_listView, ScrollBarVisibility.Auto);
                    ScrollViewer.SetVerticalScrollBarVisibility(m_listView, ScrollBarVisibility.Auto);
                    m_listView.ItemsPanel = (ItemsPanelTemplate)XamlReader.Parse("<ItemsPanelTemplate " + ns + "><VirtualizingStackPanel /></ItemsPanelTemplate>");
                    m_listView.ItemTemplate = null;
                    GridView grid = new GridView();
                    grid.Columns.Add(new GridViewColumn()
                    {
                        Header = "Name",
                        Width = 260,
                        CellTemplate = (DataTemplate)XamlReader.Parse("<DataTemplate " + ns + "><StackPanel Orientation=\"Horizontal\">"
                            + "<Image Source=\"{Binding SmallIcon}\" Width=\"16\" Height=\"16\" Margin=\"0,0,4,0\" />"
                            + "<TextBlock Text=\"{Binding ShortName}\" /></StackPanel></DataTemplate>")
                    });
                    grid.Columns.Add(new GridViewColumn() { Header = "Date", Width = 140, DisplayMemberBinding = new Binding("Path") { Converter = new FileInfoTextConverter(), ConverterParameter = "Time" } });
                    grid.Columns.Add(new GridViewColumn() { Header = "Size", Width = 90, DisplayMemberBinding = new Binding("Path") { Converter = new FileInfoTextConverter(), ConverterParameter = "Size" } });
                    m_listView.View = grid;
                    break;
            }
        }

        /// <summary>
        /// 详细信息列：由路径得出修改时间或文件大小（KB）的文字
        /// </summary>
        private class FileInfoTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string path = value as string;
                if (string.IsNullOrEmpty(path))
                {
                    return "";
                }
                if ((parameter as string) == "Size")
                {
                    return File.Exists(path) ? string.Format("{0:N0} KB", (new FileInfo(path).Length + 1023) / 1024) : "";
                }
                if (File.Exists(path))
                {
                    return File.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm");
                }
                return Directory.Exists(path) ? Directory.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm") : "";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
