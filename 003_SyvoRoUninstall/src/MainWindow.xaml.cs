/*
 * Runs the product's uninstall from a WPF window. The Uninstall click reads the product's
 * UninstallString from the registry and loads the CopyFile.xml path list from that folder. A
 * background thread then stops and removes the C2000Service service, unloads the virtual COM
 * driver through VirtualComDll.dll, and deletes the listed files, shortcuts and the registry
 * entry. Each step posts progress to the UI through Dispatcher.BeginInvoke. The worker sets
 * m_IsFinished, and the final dialog sets m_IsRetention before closing the window. The Closed
 * handler uses both flags to write and launch a batch script that removes the uninstaller and
 * whatever files it still holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;

namespace SyvoRo.Uninstall
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 參數宣告
        #region DllImport
        [DllImport("kernel32.dll")]
        public static extern UInt32 WinExec(string lpCmdLine, UInt32 uCmdShow);//(內存)執行進程

        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(uint uFlags, uint dwReason);//關閉或重啟Windows

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32")]
        private static extern IntPtr GetProcAddress(IntPtr lib, string funcName);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr lib);

        /// <summary>
        /// Sequential layout with Pack = 1 mirrors a TOKEN_PRIVILEGES block holding exactly one
        /// LUID/attributes pair, so AdjustTokenPrivileges can read it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, ref IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, ref long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TokPriv1Luid newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// 啟用關機權限
        /// </summary>
        private static void EnableShutdownPrivilege()
        {
            // Enables SeShutdownPrivilege on this process's token, which ExitWindowsEx needs
            // before it can restart the machine. Each failure returns or continues silently, and
            // the reboot call is attempted anyway.
            IntPtr htok = IntPtr.Zero;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, 0x0028, ref htok))
                return;
            // Count = 1 matches the single privilege entry the struct can hold.
            TokPriv1Luid tp = new TokPriv1Luid { Count = 1, Attr = 2 };
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", ref tp.Luid))
                AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            // The token handle is closed whether or not the lookup and adjustment succeeded.
            CloseHandle(htok);
        }
        #endregion

        /// <summary>
        /// 檔案清單
        /// List to store the files need to be install
        /// </summary>
        List<string> m_CopyFileList = new List<string>();
        /// <summary>
        /// 控制項，用來顯示解除安裝進度
        /// </summary>
        UninstallProgressControl m_UninstallProgreeeCtrl = new UninstallProgressControl();
        /// <summary>
        /// Set to the install folder only when an uninstall actually starts. MainWindow_Closed uses
        /// an empty value to skip the cleanup script.
        /// </summary>
        string m_UninstallPath = "";
        /// <summary>
        /// The same resource key as m_CancelUninstallTip, so both cancel paths show the same
        /// question. All of these strings are resolved once, when the window is constructed.
        /// </summary>
        string m_IsCancelUninstallTip = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.IsCancelUnInstall", typeof(MainWindow));
        string m_Tip = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.AppTitle", typeof(MainWindow));
        string m_UninstallSuccessTip = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallSuccess", typeof(MainWindow));
        string m_UninstallSuccessReset = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallSuccessTip", typeof(MainWindow));
        string m_UninstallFailReason = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallFailReason", typeof(MainWindow));
        string m_CancelUninstallTip = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.IsCancelUnInstall", typeof(MainWindow));
        string m_LanraBexManageTip = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.LanraBexManage", typeof(MainWindow));

        /// <summary>
        /// cancel按鈕
        /// </summary>
        Button m_BtnCancel = null;
        /// <summary>
        /// uninstall按鈕
        /// </summary>
        Button m_BtnUninstall = null;

        /// <summary>
        /// 標記是否解除安裝完成
        /// </summary>
        bool m_IsFinished = false;

        /// <summary>
        /// 標記使用者是否選擇保留設定檔
        /// </summary>
        bool m_IsRetention = false;

        public static RoutedUICommand CloseWindow{get;private set;}
        #endregion

        /// <summary>
        /// Creates the routed close command once per type, so every window instance binds the same
        /// command object.
        /// </summary>
        static MainWindow()
        {
            CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(MainWindow));
        }

        public MainWindow()
        {
            InitializeComponent();
            // Replaces the XAML style with the shared resource style. That style's template
            // supplies the buttons that OnApplyTemplate looks up.
            this.Style = Application.Current.Resources["setupWindowStyle"] as Style;

            // Routes the CloseWindow command to a confirmation prompt instead of closing at once.
            CommandBindings.Add(new CommandBinding(CloseWindow, new ExecutedRoutedEventHandler(Close_Window)));

            Closed += new EventHandler(MainWindow_Closed);
            // Adds the progress control in code. The worker thread updates it later through the
            // dispatcher.
            topGrid.Children.Add(m_UninstallProgreeeCtrl);
            // Any failure while loading the icon is ignored, and the window keeps its default
            // icon.
            try
            {
                //Set Windows Icon
                string icoIamgePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images","setup.ico");
                if (System.IO.File.Exists(icoIamgePath))
                {
                    this.Icon = new BitmapImage(new Uri(icoIamgePath));
                }
            }
            catch
            { }
        }
        #region Click Event
        /// <summary>
        /// 視窗關閉, 窗示解除安裝
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            // Runs the cleanup script only after a completed uninstall. A cancel or a failed run
            // closes the window without touching the install folder.
            if (m_IsFinished && m_UninstallPath != "")
            {
                //解除安裝成功
                KillMyself();
            }
        }

        /// <summary>
        /// 獲取模板上按鈕的實例,注冊事件函數
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.Template != null)
            {
                // The buttons are found by name in the control template. If either is missing, it
                // stays null and has no handler, so the uninstall cannot start.
                m_BtnUninstall = this.Template.FindName("btnUninstall", this) as Button;
                if (m_BtnUninstall != null)
                {
                    m_BtnUninstall.Click += new RoutedEventHandler(m_BtnUninstall_Click);
                }
                m_BtnCancel = this.Template.FindName("btnCancel", this) as Button;
                if (m_BtnCancel != null)
                {
                    m_BtnCancel.Click += new RoutedEventHandler(m_BtnCancel_Click);
                }
            }
        }

        /// <summary>
        /// 取消按鈕單擊事件
        /// </summary>
        void m_BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (KMessageBox.ShowDialog(m_IsCancelUninstallTip, m_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        /// <summary>
        /// 解除安裝按鈕
        /// </summary>
        void m_BtnUninstall_Click(object sender, RoutedEventArgs e)
        {
            // GetRegistry returns "" on any failure, so File.Exists fails and the "setup folder
            // not found" message is shown. The value is used as a plain file path, so a quoted
            // string or one with arguments also fails this check.
            string UninstallerPa = GetRegistry();
            if (File.Exists(UninstallerPa))
            {
                FileInfo UninstallerPath = new FileInfo(UninstallerPa);
                // The install folder is the uninstaller's own directory, and CopyFile.xml must sit
                // beside it.
                LoadCopyFileList(UninstallerPath.DirectoryName);

                // An empty list, from a missing or empty CopyFile.xml, stops the process before
                // anything is changed.
                if (m_CopyFileList.Count > 0)
                {
                    // Disabled before the thread starts so a second click cannot launch a parallel
                    // run. It stays disabled if the run fails.
                    m_BtnUninstall.IsEnabled = false;
                    m_UninstallPath = UninstallerPath.DirectoryName;
                    // The second argument is the list size less two. For example, 12 listed paths
                    // give 10.
                    m_UninstallProgreeeCtrl.SetProgressNumber(0, m_CopyFileList.Count - 2);
                    Thread th = new Thread(new ParameterizedThreadStart((obj) =>
                    {
                        try
                        {
                            // The thread argument is the install folder passed to Start below.
                            string pathValue = obj.ToString();

                            //解除安裝Server
                            this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    m_UninstallProgreeeCtrl.SetProgressValue(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.StoppingService", this));
                                }));
                            // StopServer and UnInstallServer swallow their own errors, so a
                            // missing service does not abort the run.
                            StopServer();//停止服務
                            this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    m_UninstallProgreeeCtrl.SetProgressValue(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallingService", this));
                                }));
                            // When the service is not registered, the path is "" and the uninstall
                            // command runs in the current directory.
                            UnInstallServer(GetWindowsServiceInstallPath("C2000Service"));//反安裝服務

                            //解除安裝驅動
                            this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    m_UninstallProgreeeCtrl.SetProgressValue(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallingDriver", this));
                                }));
                            bool NeedReboot = false;
                            // Checks the uninstaller's own base directory, not the install folder.
                            // Without the DLL, NeedReboot stays false and the driver step is
                            // skipped.
                            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "VirtualComDll.dll"))
                            {
                                UninstallDriverFon(ref NeedReboot);
                            }

                            //刪除檔案
                            //刪除捷徑
                            //刪除註冊表
                            DeleteFile(pathValue);
                            DeleteShortcut();
                            DeleteRegistryKey();

                            // Set on the worker thread before the final dialog is queued, so it is
                            // already true when that dialog closes the window.
                            m_IsFinished = true;

                            // Runs on the UI thread because it shows dialogs and closes the
                            // window. m_IsRetention must be decided here, before Close, because
                            // the Closed handler reads it.
                            this.Dispatcher.BeginInvoke(new Action(
                                () =>
                                {
                                    //使用者選擇保留設定檔
                                    if (KMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.IsRetentionConfig", this), WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        m_IsRetention = true;
                                    }
                                    else//不保留設定檔
                                    {
                                        m_IsRetention = false;
                                    }

                                    // The driver DLL sets NeedReboot through its ref parameter. If
                                    // the user declines the restart, Close is never called and the
                                    // window stays open.
                                    if (NeedReboot)
                                    {
                                        if (KMessageBox.ShowDialog(m_UninstallSuccessReset, m_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                        {
                                            //重啟Windows
                                            EnableShutdownPrivilege();
                                            // The restart is requested first and Close follows.
                                            // The Closed handler therefore still writes and
                                            // launches the cleanup script.
                                            ExitWindowsEx(0x0002, 0);

                                            Close();
                                        }
                                    }
                                    else
                                    {
                                        KMessageBox.ShowDialog(m_UninstallSuccessTip, "", MessageBoxButton.OK);

                                        Close();
                                    }
                                }));
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the steps above ends the run here: the message is
                            // shown, but m_IsFinished stays false, so closing the window later
                            // runs no cleanup.
                            this.Dispatcher.BeginInvoke(new Action(
                                () =>
                                {
                                    KMessageBox.ShowDialog(m_UninstallFailReason + ex.Message, "", MessageBoxButton.OK);
                                }));
                        }
                    }))
                    {
                        // A background thread does not keep the process alive if the window is
                        // closed mid-run.
                        IsBackground = true
                    };
                    th.Start(UninstallerPath.DirectoryName);
                }
                else
                {
                    KMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.ConfigFileNotFound", this), "", MessageBoxButton.OK);
                }
            }
            else
            {
                KMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.SetupFolderNotFound", this), "", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// 獲取檔案總量
        /// </summary>
        void GetFileCount(string sourceDir, ref int fileCount)
        { 
            //Check the directory is exist
            if (!Directory.Exists(sourceDir))
            {
                // Recursively adds the number of files under sourceDir to fileCount. A missing
                // directory adds nothing. For example, 3 files at the top plus 2 in one subfolder
                // add 5.
                return;
            }
            //Get the files in directory
            string[] files = Directory.GetFiles(sourceDir);
            fileCount += files.Length;
            //Get the directory in directory
            string[] directorys = Directory.GetDirectories(sourceDir);
            for (int i = 0; i < directorys.Length; i++)
            {
                GetFileCount(directorys[i],ref fileCount);
            }
        }
        #endregion

        #region 按鈕單擊事件
        /// <summary>
        /// 關閉視窗
        /// </summary>
        void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            if (KMessageBox.ShowDialog(m_CancelUninstallTip, m_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Close();
            }
        }
        #endregion

        /// <summary>
        /// 視窗可以拖動
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Allows dragging the borderless window by its top 80 pixels.
            Point p = e.GetPosition(this);
            // A press in the top-right 30×25 area is left to the close button. For example, a
            // press at (ActualWidth − 10, 10) returns without dragging.
            if (e.LeftButton == MouseButtonState.Pressed
                 && p.Y <= 80 && p.Y >= 0)
            {
                //  Not close button click
                if (p.X >= ActualWidth - 30
                     && p.Y <= 25)
                    return;
                this.DragMove();
            }

        }
        #region 檔案操作
        /// <summary>
        /// 刪除指定路徑中的所有檔案
        /// </summary>
        void DeleteFile(string path)
        {
            // Walks path recursively, deleting only files that appear verbatim in m_CopyFileList.
            // A missing directory does nothing.
            if (Directory.Exists(path))
            {
                string[] filess = Directory.GetFiles(path);
                foreach (string fl in filess)
                {
                    // Attributes are reset on every file, listed or not, so read-only files can be
                    // deleted here or by the later script.
                    System.IO.File.SetAttributes(fl, System.IO.FileAttributes.Normal);
                    //不刪除Uninstaller.exe直到結束流程
                    //不刪除多國語言DLL
                    //不刪除虛擬COM Driver DLL
                    if (!fl.Contains("Uninstall.exe")
                     && !fl.Contains("WelneTro.Utility.MultiLanguage.dll")
                     && !fl.Contains("VirtualComDll.dll"))
                    {
                        // List.Contains compares whole strings exactly. Paths in CopyFile.xml must
                        // therefore match the full paths that Directory.GetFiles returns,
                        // including letter case.
                        if (m_CopyFileList.Contains(fl))//清單內的刪除
                        {
                            FileInfo File = new FileInfo(fl);
                            // The check is against the whole path, so any file under a folder
                            // whose name contains "Language" is kept. Files whose extension
                            // contains "xml" are also kept.
                            if (!fl.Contains("Language")
                                && !File.Extension.ToLower().Contains("xml"))//不刪除語言檔
                            {
                                // A file that cannot be deleted, for example because it is locked,
                                // is skipped silently.
                                try
                                {
                                    System.IO.File.Delete(fl);
                                }
                                catch
                                { }
                            }

                            // Progress advances for every listed file, including those kept by the
                            // checks above.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                m_UninstallProgreeeCtrl.SetProgressValue(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.DeletingFile", this) + fl);
                            }));
                        }
                    }
                }

                foreach (string directory in Directory.GetDirectories(path))
                {
                    DeleteFile(directory);
                }
            }
        }
        #endregion

        /// <summary>
        /// 刪除桌面及開始選單下的相關連結
        /// </summary>
        void DeleteShortcut()
        {
            // Removes desktop shortcuts named in App.SetupInfo and the product's Start-menu
            // folder. Any exception ends the method quietly and skips every step after it.
            SetupInfo info = App.SetupInfo;
            try
            {
                //刪除桌面捷徑
                string shortcutPath;
                foreach (ShortcutInfo shortcutInfo in info.shortcut.desktop)
                {
                    // Shortcut names are resource keys, so they are localized the same way they
                    // were at install time, and the .lnk paths match.
                    string name = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage(shortcutInfo.name);
                    shortcutPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" + name + ".lnk";
                    if (System.IO.File.Exists(shortcutPath))
                    {
                        System.IO.File.Delete(shortcutPath);
                    }
                }

                // The Start-menu folder name is also localized, from the window's own resources.
                shortcutPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\" + WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("MainWindow.LanraBexShortcutName", this);
                if (System.IO.Directory.Exists(shortcutPath))
                {
                    foreach (string str in System.IO.Directory.GetFiles(shortcutPath))
                    {
                        File.Delete(str);
                    }
                    // Directory.Delete without recursion throws if a subfolder remains. The catch
                    // below then swallows the exception.
                    System.IO.Directory.Delete(shortcutPath);
                }
            }
            catch{ }
        }

        /// <summary>
        /// 殺死佔用進程
        /// </summary>
        void KillMyself()
        {
            // Builds a batch script that deletes the files this process still holds or needs, then
            // starts it detached so it can outlive this process.
            string UnisFile = "";
            // With retention, the script keeps Config, Dump, Log, data.xml and the rest of the
            // server folder, and removes only server\driver. Without retention, it removes all of
            // them.
            if (m_IsRetention)
            {
                // The opening ping is a wait of about three seconds (timeout /w 3000 ms). It lets
                // this process exit before the script deletes Uninstall.exe and the DLLs it has
                // loaded.
                UnisFile = string.Format("ping /n 1 /w 3000 1.0.0.1>nul\r\n" +
"del /F  \"{0}\" \r\n" +
"del /F  \"{1}\" \r\n" +
"del /F  \"{2}\" \r\n" +
"del /F  \"{3}\" \r\n" +
"del /F  \"{4}\" \r\n" +
"del /F  \"{5}\" \r\n" +
"rmdir /S /Q  \"{6}\" \r\n" +
"rmdir /S /Q  \"{7}\" \r\n" +
"rmdir /S /Q  \"{8}\" \r\n" +
"rmdir /S /Q  \"{9}\" \r\n" +
"rmdir /S /Q  \"{10}\" \r\n", m_UninstallPath + "\\CopyFile.xml", m_UninstallPath + "\\Uninstall.exe", m_UninstallPath + "\\WelneTro.DumpHelper.dll", m_UninstallPath + "\\WelneTro.Utility.MultiLanguage.dll",
m_UninstallPath +"\\VirtualComDll.dll",m_UninstallPath + "\\server\\VirtualComDll.dll", m_UninstallPath + "\\Language", m_UninstallPath + "\\Image", m_UninstallPath + "\\Help",
m_UninstallPath + "\\Style", m_UninstallPath + "\\server\\driver");
            }
            else
            {
                UnisFile = string.Format("ping /n 1 /w 3000 1.0.0.1>nul\r\n" +
"del /F  \"{0}\" \r\n" +
"del /F  \"{1}\" \r\n" +
"del /F  \"{2}\" \r\n" +
"del /F  \"{3}\" \r\n" +
"rmdir /S /Q  \"{4}\" \r\n" +
"rmdir /S /Q  \"{5}\" \r\n" +
"rmdir /S /Q  \"{6}\" \r\n" +
"rmdir /S /Q  \"{7}\" \r\n" +
"rmdir /S /Q  \"{8}\" \r\n" +
"rmdir /S /Q  \"{9}\" \r\n" +
"rmdir /S /Q  \"{10}\" \r\n" +
"rmdir /S /Q  \"{11}\" \r\n" +
"del /F  \"{12}\" \r\n" +
"del /F  \"{13}\" \r\n" +
"del /F  \"{14}\" \r\n", m_UninstallPath + "\\CopyFile.xml", m_UninstallPath + "\\Uninstall.exe",m_UninstallPath + "\\VirtualComDll.dll", m_UninstallPath + "\\server\\VirtualComDll.dll", m_UninstallPath + "\\server", m_UninstallPath + "\\Config", m_UninstallPath + "\\Language", m_UninstallPath + "\\Image", m_UninstallPath + "\\Help",
m_UninstallPath + "\\Style", m_UninstallPath + "\\Dump", m_UninstallPath + "\\Log", m_UninstallPath + "\\WelneTro.DumpHelper.dll", m_UninstallPath + "\\WelneTro.Utility.MultiLanguage.dll", m_UninstallPath + "\\data.xml");
            }
            // The script is written to a new, uniquely named file in the Windows temp folder. It uses the
            // system ANSI code page so non-ASCII install paths reach cmd unchanged.
            string KillerPath = @"C:\Windows\Temp\" + Guid.NewGuid().ToString("N") + ".bat";
            // FileMode.CreateNew throws rather than overwrite an existing file. The GUID name
            // makes a clash unlikely.
            using (StreamWriter sw = new StreamWriter(new FileStream(KillerPath, FileMode.CreateNew, FileAccess.Write, FileShare.None), System.Text.Encoding.Default))
            {
                sw.Write(UnisFile);
            }
            // WinExec returns as soon as the script starts. The window is already closing, and the
            // script's initial wait covers the shutdown.
            WinExec(KillerPath, 0);
        }

        #region 服務的反安裝
        /// <summary>
        /// 停止服務
        /// </summary>
        void StopServer()
        {
            // Runs "net stop" through a hidden cmd.exe fed on standard input. The trailing "exit"
            // ends the shell so WaitForExit returns once the stop command has finished.
            try
            {
                //Stop service
                Process proc = new Process()
                {
                    StartInfo =
                    {
                        FileName = "cmd.exe",
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };
                proc.Start();
                proc.StandardInput.WriteLine("net stop C2000Service");
                proc.StandardInput.WriteLine("exit");
                proc.WaitForExit();
                proc.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// 解除安裝服務
        /// </summary>
        void UnInstallServer(string path)
        {
            try
            {
                // WorkingDirectory is the service's folder, so the relative name C2000Service.exe
                // resolves there.
                Process proc = new Process()
                {
                    StartInfo =
                    {
                        FileName = "cmd.exe",
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        WorkingDirectory = path
                    }
                };
                proc.Start();
                //Uninsatll service
                proc.StandardInput.WriteLine("C2000Service.exe uninstall");
                proc.StandardInput.WriteLine("exit");
                proc.WaitForExit();
                proc.Close();
            }
            catch
            {
            }
        }
        #endregion

        #region 虛擬COM Driver的反安裝
        /// <summary>
        /// 解除安裝虛擬com驅動程式
        /// </summary>
        bool UninstallDriverFon(ref bool pbNeedReboot)
        {
            // Returns true whenever the DLL loads, even if the export is missing and nothing was
            // called. The caller ignores the return value.
            bool result = false;
            string strPathName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualComDll.dll");
            if (File.Exists(strPathName))
            {
                try
                {
                    IntPtr lib = LoadLibrary(strPathName);//指向該DLL的指標
                    if (lib != IntPtr.Zero)
                    {
                        // "_UninstallDriver@4" is the decorated stdcall export name for a function
                        // taking 4 bytes of arguments, matching the single ref bool.
                        IntPtr myFuncAddr = GetProcAddress(lib, "_UninstallDriver@4");
                        if (myFuncAddr != IntPtr.Zero)
                        {
                            UninstallDriverDelegate ID = (UninstallDriverDelegate)Marshal.GetDelegateForFunctionPointer(myFuncAddr, typeof(UninstallDriverDelegate));
                            if (ID != null)
                            {
                                // The native function writes its restart request into
                                // pbNeedReboot, which is the caller's NeedReboot variable.
                                ID(ref pbNeedReboot);
                            }
                        }
                        // The library is freed right after the call. The file is removed later by
                        // the cleanup script, not by DeleteFile.
                        FreeLibrary(lib);
                        result = true;
                    }
                }
                catch
                {
                }
            }
            return result;
        }
        #endregion

        #region 取得註冊表服務
        /// <summary>
        /// 取得已註冊的服務安裝路徑
        /// </summary>
        /// <param name="ServiceName">服務名稱</param>
        string GetWindowsServiceInstallPath(string ServiceName)
        {
            // Reads ImagePath from the service's registry entry and returns its folder. It returns
            // "" when the service key or the value is missing.
            string RegeditKey = @"SYSTEM\CurrentControlSet\Services\" + ServiceName;
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegeditKey);
            //獲取服務安裝路徑
            if (regKey != null)
            {
                object obj = regKey.GetValue("ImagePath");
                if (obj != null)
                {
                    // Quotes are stripped first. For example, "\"C:\App\server\C2000Service.exe\""
                    // yields the folder C:\App\server.
                    FileInfo DestinationFile = new FileInfo(obj.ToString().Replace("\"", string.Empty));
                    return DestinationFile.Directory.ToString();
                }
            }
            return "";
        }
        #endregion

        #region 登錄表操作
        /// <summary>
        /// 獲取系統中安裝的路徑
        /// </summary>
        string GetRegistry()
        {
            // Looks up the product's key under the machine-wide Uninstall key and returns its
            // UninstallString value.
            SetupInfo info = App.SetupInfo;
            string installPath = "";
            try
            {
                //查找此註冊表
                string registryLocation = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                // The key is opened with write access, which needs administrator rights. A denial
                // or a null key throws, and the catch returns "".
                RegistryKey registryRoot = Registry.LocalMachine.OpenSubKey(registryLocation, true);
                // The subkey is opened twice: once to test that it exists and once to read it.
                if (registryRoot.OpenSubKey(info.general.regKey, true) != null)
                {
                    //獲取本產品的冊登錄值
                    RegistryKey location = registryRoot.OpenSubKey(info.general.regKey, true);
                    //獲取反安裝路徑
                    installPath = location.GetValue("UninstallString", "").ToString();
                    location.Close();
                }
                registryRoot.Close();
            }
            catch
            { }
            return installPath;
        }

        /// <summary>
        /// 刪除註冊表鍵值
        /// </summary>
        void DeleteRegistryKey()
        {
            // Removes the product's Uninstall registry entry so it no longer appears among
            // installed programs.
            SetupInfo info = App.SetupInfo;
            try
            {
                //刪除登錄表
                string registryLocation = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                RegistryKey registryRoot = Registry.LocalMachine.OpenSubKey(registryLocation, true);
                if (registryRoot != null)
                {
                    //刪除本文產品的登錄值 
                    registryRoot.DeleteSubKey(info.general.regKey, false);
                    // DeleteSubKey with false does not throw for a missing key. It does throw if
                    // the key has subkeys, and that exception is swallowed.
                    registryRoot.Close();
                }
            }
            catch
            { }
        }
        #endregion

        #region 解安裝檔案清單操作
        /// <summary>
        /// 載入解安裝檔案清單
        /// </summary>
        void LoadCopyFileList(string path)
        {
            // Always replaces the list, so a missing CopyFile.xml leaves it empty and the caller
            // stops the uninstall.
            m_CopyFileList = new List<string>();
            if (File.Exists(path + @"\CopyFile.xml") == true)
            {
                //讀取XML配置檔
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                // DTDs are ignored and no resolver is set, so the XML cannot pull in external
                // entities or files.
                using (XmlReader reader = XmlReader.Create(path + "\\CopyFile.xml", settings))
                {
                    var root = XElement.Load(reader);
                    // Only direct FilePath children of the root are read. For example,
                    // <Root><FilePath> C:\App\a.dll </FilePath></Root> adds "C:\App\a.dll" after
                    // trimming.
                    foreach (var file in root.Elements("FilePath"))
                    {
                        m_CopyFileList.Add(file.Value.Trim());
                    }
                }
            }
        }
        #endregion
    }
}
