using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 安装向导第二页: 安装目录和快捷方式选项
    /// </summary>
    public partial class OptionsControl : UserControl
    {
        public static readonly DependencyProperty FolderPathProperty =
            DependencyProperty.Register("FolderPath", typeof(string), typeof(OptionsControl), new PropertyMetadata(""));

        public static readonly DependencyProperty IsAddShortcutProperty =
            DependencyProperty.Register("IsAddShortcut", typeof(bool), typeof(OptionsControl), new PropertyMetadata(true));

        public static readonly DependencyProperty IsAddStartMenuProperty =
            DependencyProperty.Register("IsAddStartMenu", typeof(bool), typeof(OptionsControl), new PropertyMetadata(true));

        public OptionsControl()
        {
            InitializeComponent();

            // 默认安装到 Program Files 下 setup.json 指定的程序目录
            SyvoRo.Uninstall.SetupInfo si = App.SetupInfo;
            if (si != null && si.general != null && !string.IsNullOrEmpty(si.general.productFolder))
            {
                FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), si.general.productFolder);
            }
        }

        /// <summary>
        /// 安装目录
        /// </summary>
        public string FolderPath
        {
            get { return (string)GetValue(FolderPathProperty); }
            set { SetValue(FolderPathProperty, value); }
        }

        /// <summary>
        /// 是否创建桌面快捷方式
        /// </summary>
        public bool IsAddShortcut
        {
            get { return (bool)GetValue(IsAddShortcutProperty); }
            set { SetValue(IsAddShortcutProperty, value); }
        }

        /// <summary>
        /// 是否创建开始菜单
        /// </summary>
        public bool IsAddStartMenu
        {
            get { return (bool)GetValue(IsAddStartMenuProperty); }
            set { SetValue(IsAddStartMenuProperty, value); }
        }

        /// <summary>
        /// 选择安装目录
        /// </summary>
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (Directory.Exists(FolderPath))
                {
                    dialog.SelectedPath = FolderPath;
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FolderPath = dialog.SelectedPath;
                }
            }
        }
    }
}
