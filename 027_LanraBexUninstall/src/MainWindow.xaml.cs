using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using WelneTro.Utility.MultiLanguage;
using System.Xml.Linq;

namespace LanraBex.Uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //执行命令行程序
        [DllImport("kernel32.dll")]
        public static extern uint WinExec(
         string lpCmdLine, //[In] 指向一个以空结尾的字符串，包含要运行的程序的命令行
         uint uCmdShow //[In] 用于指定应用程序如何显示。此参数可为SW_和下列值之一
         );

        //关机或重启 调用ExitWindowsEx后，Windows将向系统中的每个可见窗口发送WM_QUERYENDSESSION消息
        [DllImport("user32.dll")]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        //加载动态链接库
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        //取得DLL文件中的函数指针
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, string funcName);

        //释放加载的动态链接库
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib); 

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

        //启用关机权限
        private static void EnableShutdownPrivilege()
        {
            IntPtr htok = IntPtr.Zero;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, 0x0028, ref htok))
                return;
            TokPriv1Luid tp = new TokPriv1Luid { Count = 1, Attr = 2 };
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", ref tp.Luid))
                AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            CloseHandle(htok);
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public static RoutedUICommand CloseWindow { get; private set; }

        /// <summary>
        /// Both buttons come from the window template and stay null if the style does not supply
        /// them.
        /// </summary>
        private Button m_BtnUninstall = null;
        private Button m_BtnCancel = null;
        /// <summary>
        /// Set on the worker thread once every step has run. It is read in Closed to decide whether
        /// the self-delete script is started.
        /// </summary>
        private bool m_IsFinished = false;
        /// <summary>
        /// Set from the final dialog. It chooses which batch script KillMyself writes.
        /// </summary>
        private bool m_IsRetention = false;
        /// <summary>
        /// Holds the full paths read from CopyFile.xml. DeleteFile removes only files whose path
        /// equals an entry exactly.
        /// </summary>
        private List<string> m_CopyFileList = new List<string>();//拷贝文件的列表
        /// <summary>
        /// Stays empty until an uninstall starts, which also keeps Closed from running the script.
        /// </summary>
        private string m_UninstallPath = "";//当前的卸载应用程序路径
        private UninstallProgressControl m_UninstallProgreeeCtrl = new UninstallProgressControl();//卸载进度条显示界面

        private string m_IsCancelUninstallTip = MultiLanguageHelper.GetMultiLanguage("MainWindow.IsCancelUnInstall", typeof(MainWindow));//是否取消卸载
        private string m_Tip = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle", typeof(MainWindow));//提示
        private string m_UninstallSuccessTip = MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallSuccess", typeof(MainWindow));//卸载成功
        private string m_UninstallSuccessReset = MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallSuccessTip", typeof(MainWindow));//卸载windows驱动需要重启，是否重启
        private string m_UninstallFailReason = MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallFailReason", typeof(MainWindow));//卸载失败
        private string m_CancelUninstallTip = MultiLanguageHelper.GetMultiLanguage("MainWindow.IsCancelUnInstall", typeof(MainWindow));//是否取消卸载
        private string m_LanraBexManageTip = MultiLanguageHelper.GetMultiLanguage("MainWindow.LanraBexManage", typeof(MainWindow));

        public MainWindow()
        {
            //构造函数
            InitializeComponent();
            // The window template, and so the buttons found in OnApplyTemplate, comes from this
            // style.
            Style = Application.Current.Resources["setupWindowStyle"] as Style;//获取资源文件
            CommandBindings.Add(new CommandBinding(CloseWindow, Close_Window));//关闭窗口
            Closed += MainWindow_Closed;
            //卸载进度条显示
            topGrid.Children.Add(m_UninstallProgreeeCtrl);
        }

        //关闭窗体
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Runs only after a completed uninstall. The batch script removes this program's own
            // files, which cannot be deleted while it runs.
            if (m_IsFinished && m_UninstallPath != "")
            {
                KillMyself();
            }
        }

        //初始化关闭窗口命令
        static MainWindow()
        {
            // Created once, before any instance binds it in the constructor.
            CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(MainWindow));
        }

        /// <summary>
        /// 描述当按钮等控件被点击时的相关事件
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Template != null)
            {
                //立即卸载按钮
                m_BtnUninstall = Template.FindName("btnUninstall", this) as Button;
                if (m_BtnUninstall != null)
                {
                    m_BtnUninstall.Click += m_BtnUninstall_Click;
                }

                m_BtnCancel = Template.FindName("btnCancel", this) as Button;
                if (m_BtnCancel != null)
                {
                    m_BtnCancel.Click += m_BtnCancel_Click;
                }

            }
        }

        /// <summary>
        /// 这个按钮为取消按钮函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(m_IsCancelUninstallTip, m_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        /// <summary>
        /// 点击的是执行卸载的按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_BtnUninstall_Click(object sender, RoutedEventArgs e)
        {
            //卸载服务端
            string sUninstallReg = GetRegistry();
         
            // The uninstall string names a file inside the install directory. The empty string
            // that GetRegistry returns on failure does not pass this check.
            if (File.Exists(sUninstallReg))
            {
                FileInfo fi = new FileInfo(sUninstallReg);
                //获取当前安装目录文件数
                LoadCopyFileList(fi.DirectoryName);

                // An empty list means CopyFile.xml is missing or has no FilePath entries.
                if (m_CopyFileList.Count > 0)
                {
                    m_BtnUninstall.IsEnabled = false;
                    m_UninstallPath = fi.DirectoryName;
                    // The maximum is two less than the list size. SetProgressValue stops adding
                    // once the bar reaches it, so later steps only change the text.
                    m_UninstallProgreeeCtrl.SetProgressNumber(0, m_CopyFileList.Count - 2);
                    // Runs on a worker thread so the window keeps repainting. Every UI update goes
                    // through the Dispatcher.
                    var func = new ParameterizedThreadStart(x =>
                    {
                        try
                        {
                            string path = x.ToString();
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //停止相关服务
                                m_UninstallProgreeeCtrl.SetProgressValue(1, MultiLanguageHelper.GetMultiLanguage("MainWindow.StoppingService", this));
                            }));

                            // The service is stopped before its executable uninstalls it, and both
                            // happen before any files are deleted.
                            StopServer();

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //卸载服务
                                m_UninstallProgreeeCtrl.SetProgressValue(1, MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallingService", this));
                            }));

                            // This directory comes from the service's registry ImagePath, not from
                            // the install path found above.
                            UnInstallServer(GetWindowsServiceInstallPath("C2000Service"));

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                //卸载驱动
                                m_UninstallProgreeeCtrl.SetProgressValue(1, MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallingDriver", this));
                            }));
                            bool bNeedReboot = false;
                            // The driver library is loaded from the uninstaller's own directory.
                            // DeleteFile skips it, so the batch script removes it after exit.
                            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "VirtualComDll.dll"))
                            {
                                UninstallDriverFon(ref bNeedReboot);
                            }
                            

                            // Files are deleted only after the service and driver steps have run.
                            DeleteFile(path);

                            DeleteShortcut();//删除快捷方式

                            DeleteRegistryKey();//删除注册表键值

                            // Any exception before this line goes to the catch, so the Closed
                            // handler will not run the self-delete script.
                            m_IsFinished = true;

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                
                                // The answer must be stored before Close, because closing triggers
                                // KillMyself, which reads it.
                                if (MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("MainWindow.IsRetentionConfig", this),
                                                MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    m_IsRetention = true;
                                }
                                else
                                {
                                    m_IsRetention = false;
                                }

                                if (bNeedReboot)
                                {
                                    // ExitWindowsEx flag 2 requests a reboot. Close then runs so
                                    // the cleanup script is still written and started.
                                    if (MessageBox.Show(m_UninstallSuccessReset, m_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        //重启系统
                                        EnableShutdownPrivilege();
                                        ExitWindowsEx(2, 0);
                                        Close();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(m_UninstallSuccessTip);
                                    Close();
                                }

                            }));
                        }
                        catch(Exception err)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageBox.Show(m_UninstallFailReason + err.Message);
                            }));
                        }
                    });

                    // As a background thread, it does not keep the process alive if the window
                    // closes mid-uninstall.
                    var thread = new Thread(func) { IsBackground = true };
                    thread.Start(fi.DirectoryName);
                }
                else
                {
                    //配置文件
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("MainWindow.ConfigFileNotFound", this));
                }
            }
            else
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("MainWindow.SetupFolderNotFound", this));
            }
        }

        //获取文件的数量
        private void GetFileCount(string sourceDir, ref int fileCount)
        {
            // A missing directory leaves the count unchanged. Subdirectories are counted
            // recursively.
            if (!Directory.Exists(sourceDir))
            {
                return;
            }

            string[] fileNames = Directory.GetFiles(sourceDir);

            fileCount = fileCount + fileNames.Length;

            string[] dirctNames = Directory.GetDirectories(sourceDir);

            for (int i = 0; i < dirctNames.Length; i++)
            {
                GetFileCount(dirctNames[i], ref fileCount);
            }
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show(m_CancelUninstallTip, m_Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        /// <summary>
        /// 左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //左键按下拖动窗体
            Point pt = e.GetPosition(this);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only the top 80 pixels drag the window. The top-right 30 by 25 area is left out
                // so the close button still gets its click instead of DragMove.
                if (pt.Y <= 80 && pt.Y >= 0)
                {
                    //关闭按钮
                    if (pt.X >= ActualWidth - 30 && pt.Y <= 25)
                    {
                        return;
                    }
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// 删除文件夹及内部拷贝的文件
        /// </summary>
        /// <param name="path"></param>
        private void DeleteFile(string path)
        {
            //删除文件
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path);

                foreach (string file in files)
                {
                    // Attributes are reset first so read-only files can be deleted. This runs for
                    // every file, listed or not.
                    File.SetAttributes(file, FileAttributes.Normal);

                    //判断该文件是否为拷贝的文件，如果不是拷贝的文件则不能删除
                    if (!file.Contains("LanraBex.Uninstall.exe") && !file.Contains("WelneTro.Utility.MultiLanguage.dll") 
                        && !file.Contains("VirtualComDll.dll") && m_CopyFileList.Contains(file) )
                    {
                        // The uninstaller, its language DLL and the driver DLL are skipped here
                        // and left to the batch script. Matching is by substring on the full path,
                        // so any path containing these names is skipped too.
                        FileInfo fi = new FileInfo(file);

                        // Paths containing Language and all xml files are not deleted here. The
                        // progress step below still counts them.
                        if (!file.Contains("Language") && !fi.Extension.ToLower().Contains("xml"))
                        {
                            //删除文件
                            try
                            {
                                // A file that cannot be deleted is skipped silently.
                                File.Delete(file);
                            }
                            catch
                            {
                            }
                        }
                        

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            m_UninstallProgreeeCtrl.SetProgressValue(1, MultiLanguageHelper.GetMultiLanguage("MainWindow.DeletingFile", this) + file);
                        }));
                    }
                }

                // Recursion visits every subdirectory but removes no directories; the batch
                // script's rmdir lines do that.
                string[] dirctNames = Directory.GetDirectories(path);
                foreach (string directory in dirctNames)
                {
                    DeleteFile(directory);
                }
            }
        }

        //删除快捷方式
        private void DeleteShortcut()
        {
            try
            {
                //清除桌面快捷方式
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" + m_LanraBexManageTip + ".lnk";
                // The link name comes from the current language pack.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                //清除开始菜单快捷方式
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\" + MultiLanguageHelper.GetMultiLanguage("MainWindow.LanraBexShortcutName", this);
                // The Start menu folder is emptied and removed. Directory.Delete throws if
                // subfolders remain, and the catch then ends the method.
                if (Directory.Exists(path))
                {
                    string[] files = Directory.GetFiles(path);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(path);
                }
            }
            catch
            {
            }
        }

        //杀死自己
        private void KillMyself()
        {
            //创建bat脚本删除
            string sCmd = "";
            if (m_IsRetention)
            {
                // The ping with a 3000 ms timeout acts as a pause so this process can exit before
                // its own files are deleted. Retention keeps Config, Dump, Log, data.xml and the
                // rest of the server folder.
                sCmd = @"ping /n 1 /w 3000 1.0.0.1>nul
del /F  ""{0}"" 
del /F  ""{1}"" 
del /F  ""{2}"" 
del /F  ""{3}"" 
del /F  ""{4}"" 
del /F  ""{5}"" 
rmdir /S /Q  ""{6}"" 
rmdir /S /Q  ""{7}"" 
rmdir /S /Q  ""{8}"" 
rmdir /S /Q  ""{9}"" 
rmdir /S /Q  ""{10}"" 
";
                // Arguments fill the placeholders by position, so a new script line needs a
                // matching argument.
                sCmd = string.Format(sCmd, m_UninstallPath + "\\CopyFile.xml", m_UninstallPath + "\\LanraBex.Uninstall.exe",
                    m_UninstallPath + "\\WelneTro.DumpHelper.dll", m_UninstallPath + "\\WelneTro.Utility.MultiLanguage.dll",
                    m_UninstallPath + "\\VirtualComDll.dll",
                     m_UninstallPath + "\\server\\VirtualComDll.dll",
                    m_UninstallPath + "\\Language", m_UninstallPath + "\\Image",
                     m_UninstallPath + "\\Help", m_UninstallPath + "\\Style", m_UninstallPath + "\\server\\driver");
            }
            else
            {
                // Without retention, the whole server folder, Config, Dump, Log and data.xml are
                // removed as well.
                sCmd = @"ping /n 1 /w 3000 1.0.0.1>nul
del /F  ""{0}"" 
del /F  ""{1}"" 
del /F  ""{2}"" 
del /F  ""{3}"" 
rmdir /S /Q  ""{4}"" 
rmdir /S /Q  ""{5}"" 
rmdir /S /Q  ""{6}"" 
rmdir /S /Q  ""{7}"" 
rmdir /S /Q  ""{8}"" 
rmdir /S /Q  ""{9}"" 
rmdir /S /Q  ""{10}"" 
rmdir /S /Q  ""{11}"" 
del /F  ""{12}"" 
del /F  ""{13}"" 
del /F  ""{14}"" 
";
                sCmd = string.Format(sCmd, m_UninstallPath + "\\CopyFile.xml", m_UninstallPath + "\\LanraBex.Uninstall.exe", m_UninstallPath + "\\VirtualComDll.dll",
                    m_UninstallPath + "\\server\\VirtualComDll.dll", m_UninstallPath + "\\server", m_UninstallPath + "\\Config", 
                    m_UninstallPath + "\\Language", m_UninstallPath + "\\Image", 
                    m_UninstallPath + "\\Help", m_UninstallPath + "\\Style", m_UninstallPath + "\\Dump", 
                    m_UninstallPath + "\\Log", m_UninstallPath + "\\WelneTro.DumpHelper.dll",  m_UninstallPath + "\\WelneTro.Utility.MultiLanguage.dll",
                    m_UninstallPath + "\\data.xml");
            }


            // The script is written to a new, uniquely named file in the Windows temp folder.
            // Encoding.Default writes it in the system ANSI code page.
            string path = @"C:\Windows\Temp\" + Guid.NewGuid().ToString("N") + ".bat";
            using (StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None), Encoding.Default))
            {
                sw.Write(sCmd);
            }
            // Show flag 0 hides the console window. WinExec returns without waiting for the
            // script.
            WinExec(path, 0);
        }

        //停止服务
        private void StopServer()
        {
            try
            {
                // Commands are typed into a hidden cmd through redirected input. Exit lets
                // WaitForExit return once they have run. Errors are swallowed so the uninstall
                // goes on.
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.StandardInput.WriteLine("net stop C2000Service");
                process.StandardInput.WriteLine("exit");
                process.WaitForExit();
                process.Close();
            }
            catch
            {
            }
        }

        //卸载服务
        private void UnInstallServer(string path)
        {
            try
            {
                // Same pattern as StopServer, run from the service directory so the bare
                // executable name resolves there.
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.WorkingDirectory = path;
                process.Start();
                process.StandardInput.WriteLine("C2000Service.exe uninstall");
                process.StandardInput.WriteLine("exit");
                process.WaitForExit();
                process.Close();
            }
            catch
            {
            }
        }

        //卸载驱动
        private bool UninstallDriverFon(ref bool pbNeedReboot)
        {
            // Returns true once the library has loaded, whether or not the export was found. The
            // reboot flag changes only through the native call.
            bool bResult = false;
            string sPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualComDll.dll");

            if (File.Exists(sPath))
            {
                try
                {

                    IntPtr pLib = LoadLibrary(sPath);//注册DLL库  
                    if (pLib != IntPtr.Zero)
                    {
                        // The export is looked up by this exact decorated name.
                        IntPtr unInstallPtr = GetProcAddress(pLib, "_UninstallDriver@4");//通过函数名称得到执行程序函数指针  
                        if (unInstallPtr != IntPtr.Zero)
                        {
                            UninstallDriverDelegate uninstall = (UninstallDriverDelegate)Marshal.GetDelegateForFunctionPointer(unInstallPtr, typeof(UninstallDriverDelegate));

                            if (uninstall != null)
                            {
                                //卸载驱动
                                uninstall(ref pbNeedReboot);
                            }

                        }

                        // Freed only after the native call has returned.
                        FreeLibrary(pLib);//释放加载的动态链接库  
                        bResult = true;
                    }

                }
                catch
                {
                }
            }

            return bResult;
        }

        //获取服务安装路径
        private string GetWindowsServiceInstallPath(string ServiceName)
        {
            string path = "SYSTEM\\CurrentControlSet\\Services\\" + ServiceName;
            // Returns an empty string when the service key or its ImagePath value is absent.
            RegistryKey keyRoot = Registry.LocalMachine.OpenSubKey(path);

            if (keyRoot != null)
            {
                object value = keyRoot.GetValue("ImagePath");
                if (value != null)
                {
                    string dllPath = value.ToString();
                    // Quotes around ImagePath are stripped before its directory is taken.
                    dllPath = dllPath.Replace("\"", string.Empty);

                    FileInfo fi = new FileInfo(dllPath);
                    return fi.Directory.ToString();
                }
            }

            return "";
        }

        //从注册表中获取当前安装目录保存的文件
        private string GetRegistry()
        {
            string cRegisteredOwner = "";
            try
            {
                //遍历查询
                string strSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                // The key is opened writable, so without write rights an exception occurs and the
                // empty default is returned.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(strSubKey, true);
                RegistryKey key0;
                // A missing LanraBexManage key also leaves the result empty.
                if ((key0 = regkey.OpenSubKey("LanraBexManage", true)) != null)
                {
                    key0 = regkey.OpenSubKey("LanraBexManage", true);
                    cRegisteredOwner = key0.GetValue("UninstallString", "").ToString();
                    key0.Close();
                }
                regkey.Close();
            }
            catch
            {

            }

            return cRegisteredOwner;
        }

        //删除注册表
        private void DeleteRegistryKey()
        {
            try
            {
                //遍历查询
                string strSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(strSubKey, true);
                if (regkey != null)
                {
                    // With false, a missing key is not an error.
                    regkey.DeleteSubKey("LanraBexManage", false);
                    regkey.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 加载拷贝文件列表
        /// </summary>
        /// <param name="path"></param>
        private void LoadCopyFileList(string path)
        {
            // The list is replaced on each call. Only FilePath elements directly under the root
            // are read, each trimmed.
            m_CopyFileList = new List<string>();
            //加载拷贝文件CopyFile.XML
            if (File.Exists(path + "\\CopyFile.xml"))
            {
                XElement root = XElement.Load(path + "\\CopyFile.xml");
                var elements = from item in root.Elements("FilePath")
                               select item;

                foreach (var item in elements)
                {
                    m_CopyFileList.Add(item.Value.Trim());
                }
            }
        }
    }

}
