/*
 * A WPF setup wizard that stacks four pages (welcome, options, progress, finished) in topGrid and
 * moves through them with the template's Next button, tracking the visible page in
 * m_CurrentShowIndex. Entering the progress page starts a background thread that installs runtime
 * packages, stops the C2000Service service, copies the Resource\ApplicationFile tree into the
 * chosen folder, records the copied paths in CopyFile.xml, reinstalls the service, adds firewall
 * entries and writes an Uninstall registry key. The worker never touches UI objects directly:
 * progress updates, shortcut creation and the final page switch are posted through
 * Dispatcher.BeginInvoke. m_CopyFileList is filled by DirectoryCopy and read by SaveCopyFileList,
 * so the copy must run first. Clicking Finish on the last page runs sc to start the service and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Threading;
using NetFwTypeLib;
using SyvoRo.Uninstall;
using WelneTro.DumpHelper;
using WelneTro.Utility.MultiLanguage;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SyvoRo.SetupV2
{
    public partial class MainWindow : Window
    {
        #region members
        /// <summary>
        /// Wizard pages in display order; a page's position here is the value m_CurrentShowIndex
        /// holds while it is shown, and btnNext_Click relies on 1 being the options page, 2 the
        /// progress page and the last entry the finished page.
        /// </summary>
        List<UserControl> m_UserControlList = new List<UserControl>();
        /// <summary>
        /// Zero-based index of the visible page; it starts at 0, the welcome page.
        /// </summary>
        int m_CurrentShowIndex;
        /// <summary>
        /// Both buttons live in the window template and are found in OnApplyTemplate, so they stay
        /// null if the template has no element with that name.
        /// </summary>
        Button m_BtnNext;
        Button m_BtnCancel;
        WelcomeControl m_WelcomeCtrl = new WelcomeControl();
        OptionsControl m_OptionsCtrl = new OptionsControl();
        SetupProgressControl m_SetupProgressCtrl = new SetupProgressControl();
        SetupFinishedControl m_SetupFinishedCtrl = new SetupFinishedControl();
        /// <summary>
        /// Setup worker; it stays null until the progress page is reached, which is why cancel and
        /// close check it before calling Abort.
        /// </summary>
        Thread m_SetupThread;
        /// <summary>
        /// Destination paths of every file copied by DirectoryCopy, later written out by
        /// SaveCopyFileList.
        /// </summary>
        List<string> m_CopyFileList = new List<string>();
        /// <summary>
        /// Fallback version: it is passed as the INI default in the constructor and ends up in the
        /// registry DisplayVersion value.
        /// </summary>
        string m_CurrentVersion = "1.0.0.1";
        /// <summary>
        /// Localized texts are resolved once, when the window is built; m_LanraBexToolText is both
        /// the registry DisplayName and the name of the desktop link that DeleteShortcut removes.
        /// </summary>
        string m_LanraBexToolText = MultiLanguageHelper.GetMultiLanguage("MainWindow.LanraBexToolText", typeof(MainWindow));
        string m_NetTestToolText = MultiLanguageHelper.GetMultiLanguage("MainWindow.NetTestToolText", typeof(MainWindow));
        string m_SerialPortTestText = MultiLanguageHelper.GetMultiLanguage("MainWindow.SerialPortTestText", typeof(MainWindow));
        string m_CompanyName = MultiLanguageHelper.GetMultiLanguage("MainWindow.CompanyName", typeof(MainWindow));
        string m_GPRSDTUToolText = MultiLanguageHelper.GetMultiLanguage("MainWindow.GPRSDTUToolName", typeof(MainWindow));
        string m_GPRSDTUServerText = MultiLanguageHelper.GetMultiLanguage("MainWindow.GPRSDTUServerName", typeof(MainWindow));
        #endregion

        #region 

        /// <summary>
        /// Created once by the static constructor and bound to Close_Window in each instance's
        /// constructor.
        /// </summary>
        public static RoutedUICommand CloseWindow { get; private set; }

        // 初始化 CloseWindow
        static MainWindow()
        {
            CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(MainWindow));
        }
        #endregion

        // 加载 INI 其中的一段
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #region constructor

        /// <summary>
        /// oldPath, when not empty, pre-fills the options page folder. The pages are put in the
        /// list here but only added to the visual tree in MainWindow_Loaded.
        /// </summary>
        public MainWindow(string oldPath = "")
        {
            InitializeComponent();

            this.Style = App.Current.Resources["setupWindowStyle"] as Style;

            // Any invoker of CloseWindow goes through Close_Window, which refuses to close while
            // the install is running.
            this.CommandBindings.Add(new CommandBinding(CloseWindow, Close_Window));

            // The order of these Add calls fixes the page indices 0 to 3 that btnNext_Click tests.
            m_UserControlList.Add(m_WelcomeCtrl);
            m_UserControlList.Add(m_OptionsCtrl);

            // 保存上一次路径
            if (!string.IsNullOrEmpty(oldPath))
            {
                m_OptionsCtrl.FolderPath = oldPath;
            }

            m_UserControlList.Add(m_SetupProgressCtrl);
            m_UserControlList.Add(m_SetupFinishedCtrl);

            // 将UserControl 添加到 topGrid
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            // 获取当前版本号
            string strPath = AppDomain.CurrentDomain.BaseDirectory + @"Resource\ApplicationFile\Config\Version.ini";
            // Reads key Version in section VersionInfo into a 100-character buffer; if the key is
            // missing the API copies the default, which is the current m_CurrentVersion, so
            // nothing changes.
            if (File.Exists(strPath))
            {
                StringBuilder temp = new StringBuilder(100);
                GetPrivateProfileString("VersionInfo", "Version", m_CurrentVersion, temp, 100, strPath);

                // An explicitly empty INI value yields an empty string, and this check keeps the
                // built-in version in that case.
                if (!string.IsNullOrEmpty(temp.ToString()))
                {
                    m_CurrentVersion = temp.ToString();
                }
            }

            // Any failure to load the icon is swallowed and the window keeps whatever icon it
            // already has.
            try
            {
                string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "ApplicationFile", "Images", "setup.ico");
                if (File.Exists(fileName))
                {
                    this.Icon = new BitmapImage(new Uri(fileName));
                }
            }
            catch
            { }
        }
        #endregion

        #region public methods
        /// <summary>
        /// 窗口加载完毕时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the pages are added to topGrid only once, even if Loaded
            // fires again.
            this.Loaded -= MainWindow_Loaded;

            // All pages share one grid cell, so they sit on top of each other; only index 0 stays
            // visible and the rest are Hidden until Next plays the show storyboard on them.
            for (int i = 0; i < m_UserControlList.Count; i++)
            {
                this.topGrid.Children.Add(m_UserControlList[i]);
                if (i > 0)
                {
                    m_UserControlList[i].Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 改变语言
        /// </summary>
        /// <param name="curLan"></param>
        /// <returns></returns>
        private bool ChangeLanguage(string curLan)
        {
            // Returns true at once if curLan is already active. It returns true after switching
            // only when LanguageConfig.xml exists, and false otherwise; an exception shows the
            // error text and also gives false.
            bool succ = false;
            string configFile = AppDomain.CurrentDomain.BaseDirectory + @"Resource\ApplicationFile\Language\LanguageConfig.xml";

            try
            {
                // 切换语言
                LanguageService languageService = new LanguageService();

                if (languageService.CurrentLanguage == curLan)
                {
                    return true;
                }

                if (File.Exists(configFile))
                {
                    languageService.ChangeLanguage(curLan, true);
                    succ = true;
                }
            }
            catch (Exception e)
            {
                KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MainWindow.ChangeSetupLanguageFaile", this) + e.Message, MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.OK);
            }

            return succ;
        }

        /// <summary>
        /// The Next and Cancel buttons belong to the template, not the content, so they can only be
        /// looked up and wired once the template has been applied; a missing button is simply left
        /// unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.Template != null)
            {
                m_BtnNext = this.Template.FindName("btnNext", this) as Button;
                if (m_BtnNext != null)
                {
                    m_BtnNext.Click += new RoutedEventHandler(btnNext_Click);
                }
                m_BtnCancel = this.Template.FindName("btnCancel", this) as Button;
                if (m_BtnCancel != null)
                {
                    m_BtnCancel.Click += new RoutedEventHandler(btnCancel_Click);
                }
            }
        }
        #endregion

        #region 【Event】

        #region 【Button】

        /// <summary>
        /// 取消安装
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation, then aborts the worker if it was started; any exception from
            // Abort is ignored before the window closes.
            if (KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MainWindow.IsCancelSetupTip", this), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (m_SetupThread != null)
                {
                    try
                    {
                        m_SetupThread.Abort();
                    }
                    catch
                    { }
                }

                this.Close();
            }
        }

        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // This handler drives the whole wizard. The worker also calls it with null arguments
            // once setup is done, to move from the progress page to the finished page.
            if (m_BtnNext != null)
            {
                #region 【判断】

                // On the options page a folder of only whitespace counts as empty and blocks
                // moving on.
                if (m_CurrentShowIndex == 1)
                {
                    if (string.IsNullOrEmpty(m_OptionsCtrl.FolderPath.Trim()))
                    {
                        KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MainWindow.PlsSelectSetupDir", this), "", MessageBoxButton.OK);
                        return;
                    }
                }
                #endregion

                // Next animates from the current page to the following one, so it must run before
                // the index is incremented. On the last page, index 3, the button acts as Finish
                // instead.
                if (m_CurrentShowIndex < m_UserControlList.Count - 1)
                {
                    Next();
                    m_CurrentShowIndex++;
                }
                else
                {
                    // 避免自动化检测工具出问题
                    StartServer();
                    this.Close();
                    return;
                }

                // The new index 2 means the progress page has just appeared. Both buttons stay
                // disabled until the worker re-enables Next, and Close_Window checks that same
                // flag.
                if (m_CurrentShowIndex == 2)
                {
                    m_BtnNext.IsEnabled = false;
                    m_BtnCancel.IsEnabled = false;

                    // 启动一个线程安装
                    bool isSetupService = true;

                    // The steps below run strictly in sequence on this thread; each UI update is
                    // posted with Dispatcher.BeginInvoke because the page controls belong to the
                    // UI thread.
                    m_SetupThread = new Thread(new ParameterizedThreadStart((obj) =>
                    {
                        try
                        {
                            #region 【复制 LanraBex 文件】

                            // obj is the folder path with a trailing backslash added before Start;
                            // later concatenations such as targetDir + "CopyFile.xml" and path +
                            // "Uninstall.exe" depend on it.
                            string targetDir = obj.ToString();
                            // Everything under the setup's own Resource\ApplicationFile folder is
                            // mirrored into the target folder with the same structure.
                            string sourceDir = AppDomain.CurrentDomain.BaseDirectory + @"Resource\ApplicationFile" + "\\";

                            // 获取文件数
                            int fileCount = 0;

                            // The maximum is one slot per file plus one for the service step, and
                            // each step calls SetProgressValue with 1. For example, 120 files give
                            // a maximum of 121.
                            GetFileCount(sourceDir, ref fileCount);

                            // After this post the worker installs the runtimes, stops the service
                            // so its files are not locked, copies the tree, saves the copied list
                            // and copies setup.json. SaveCopyFileList must come after
                            // DirectoryCopy because it reads the list that DirectoryCopy fills.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                m_SetupProgressCtrl.SetProgressNumber(0, fileCount + 1);
                            }));

                            // 安装 Microsoft Visual C++ 2005 Redistributable Package
                            InstallRuntimeLib();

                            // 避免部分文件占用
                            StopServer();

                            // 复制文件
                            DirectoryCopy(sourceDir, targetDir);

                            // 保存拷贝文件列表
                            SaveCopyFileList(targetDir);

                            // 拷贝安装信息
                            CopySetupInfo(targetDir);

                            #endregion

                            #region 【安装服务】

                            // 赋安装服务权限
                            if (isSetupService)
                            {
                                // The single extra progress slot reserved above is used here.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    m_SetupProgressCtrl.SetProgressValue(1, MultiLanguageHelper.GetMultiLanguage("MainWindow.SetupService", this));
                                }));

                                // 卸载
                                string installedPath = GetWindowsServiceInstallPath("C2000Service");
                                // An empty string means the service's registry key or its
                                // ImagePath value is missing. Otherwise the old copy is
                                // uninstalled from the folder of its existing executable, which
                                // may differ from the new target.
                                if (installedPath != "")
                                {
                                    UnInstallServer(installedPath);
                                }

                                // 安装
                                InstallServer(targetDir);

                                // 判断服务是否安装成功
                                if (!ServiceExists())
                                {
                                    // InstallServer swallows its own errors, so this registry
                                    // check is the only way a failed install is detected.
                                    // Returning here skips the firewall, registry, shortcut and
                                    // final-page steps.
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MainWindow.SetupServiceFail", this), "", MessageBoxButton.OK);
                                        this.Close();
                                    }));

                                    return;
                                }
                            }
                            #endregion

                            #region 【服务加入防火墙】

                            // The folder choice must match InstallServer's \server\ or \serverX64\
                            // so that the firewall entry names the executable that was actually
                            // installed.
                            string subDir = "server";
                            if (Environment.Is64BitOperatingSystem)
                            {
                                subDir = "serverX64";
                            }

                            string strServerPath = Path.Combine(targetDir, subDir, "C2000Service.exe");
                            // AddAppToFirewall ignores its own failures, so a missing firewall
                            // entry does not stop setup.
                            AddAppToFirewall(strServerPath, "C2000Service");

                            #endregion 【服务加入防火墙】

                            #region 【注册表】

                            // SyvoRoTool
                            string strDeviceManageToolPath = Path.Combine(targetDir, "WelneTro.DeviceManagerTool.exe");
                            // The device manager tool gets its own firewall entry under the name
                            // SyvoRoTool.
                            AddAppToFirewall(strDeviceManageToolPath, "SyvoRoTool");

                            // 编辑注册表
                            EditRegistry(targetDir);
                            #endregion

                            // Shortcut work runs on the UI thread because it reads the options
                            // page check boxes. Old links are deleted first so the new set
                            // replaces them.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                #region 【删除快捷方式】

                                DeleteShortcut();

                                #endregion

                                #region 【创建快捷方式】
                                if (m_OptionsCtrl.IsAddShortcut)
                                {
                                    CreateDesktopShortcut(targetDir);
                                }

                                if (m_OptionsCtrl.IsAddStartMenu)
                                {
                                    CreateStartMenuShortcut(targetDir);
                                }
                                #endregion
                            }));

                            #region 【完成】

                            // This is posted to the same dispatcher after the shortcut work, so it
                            // runs after it. With the index at 2, the simulated click calls Next,
                            // sets the index to 3, shows the Finish text and disables Cancel; Next
                            // is then re-enabled so Finish can be pressed.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.btnNext_Click(m_BtnNext, null);
                                m_BtnNext.IsEnabled = true;
                            }));

                            #endregion
                        }
                        catch (Exception err)
                        {
                            // Only exceptions that escape the steps arrive here; for example
                            // DirectoryCopy and SaveCopyFileList throw, while the service,
                            // firewall, registry and shortcut helpers catch their own errors.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MainWindow.SetupFailReason", this) + err.Message, "", MessageBoxButton.OK);
                                this.Close();
                            }));
                        }
                    }));

                    // As a background thread, the worker does not keep the process alive once the
                    // window has closed.
                    m_SetupThread.IsBackground = true;

                    // Adds a trailing backslash, so for example "D:\App" becomes "D:\App\"; a path
                    // that already ends with one is left unchanged.
                    string path = m_OptionsCtrl.FolderPath.Trim();
                    if (path.Length > 0)
                    {
                        if (path[path.Length - 1].ToString() != "\\")
                        {
                            path += "\\";
                        }
                    }
                    m_SetupThread.Start(path);
                }

                // Reaching the last page turns Next into Finish and disables Cancel.
                if (m_CurrentShowIndex == m_UserControlList.Count - 1)
                {
                    m_BtnNext.Content = MultiLanguageHelper.GetMultiLanguage("Common.Finish");

                    if (m_BtnCancel != null)
                    {
                        m_BtnCancel.IsEnabled = false;
                    }
                }

                // The options page labels the button Next.
                if (m_CurrentShowIndex == 1)
                {
                    m_BtnNext.Content = MultiLanguageHelper.GetMultiLanguage("MainWindow.Next", this);
                }
            }
        }
        #endregion

        #region 【防火墙】

        /// <summary>
        /// 添加应用到防火墙
        /// </summary>
        /// <param name="fileName">应用路径</param>
        /// <param name="appName">应用名称</param>
        private void AddAppToFirewall(string fileName, string appName)
        {
            // Uses the legacy Windows Firewall COM objects to add an authorized application to the
            // current profile; any COM or permission failure is ignored.
            try
            {
                INetFwMgr netFwMgr = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
                INetFwAuthorizedApplication app = (INetFwAuthorizedApplication)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication"));

                app.Name = appName;
                app.ProcessImageFileName = fileName;
                app.Enabled = true;

                netFwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(app);
            }
            catch(Exception)
            { }
        }
        #endregion

        #region 【Show > Hide】ShowFinsih

        /// <summary>
        /// 下一步
        /// </summary>
        private void Next()
        {
            // ++
            Storyboard sb = App.Current.Resources["showWizardContent"] as Storyboard;
            // Hides the current page and shows the next one, so the caller must make sure a next
            // page exists. If either storyboard resource is missing, that half of the transition
            // is skipped.
            Storyboard hideSb = App.Current.Resources["hideWizardContent"] as Storyboard;

            // 1 - 2
            if (hideSb != null)
            {
                hideSb.Begin(m_UserControlList[m_CurrentShowIndex]);
            }

            if (sb != null)
            {
                sb.Begin(m_UserControlList[m_CurrentShowIndex + 1]);
            }
        }
        #endregion

        #region 鼠标移动时拖动窗体

        /// <summary>
        /// 鼠标按下时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press in the top 80 pixels drags the window. For example, a press
            // at (ActualWidth - 10, 10) falls in the 30 by 25 close-button corner and returns
            // without dragging.
            Point currentPoint = e.GetPosition(this);

            if (e.LeftButton == MouseButtonState.Pressed && currentPoint.Y <= 80 && currentPoint.Y >= 0)
            {
                // 关闭按钮
                if (currentPoint.X >= this.ActualWidth - 30 && currentPoint.Y <= 25)
                {
                    return;
                }

                // DragMove throws unless the left button is down, and the check above guarantees
                // that it is.
                this.DragMove();
            }
        }
        #endregion

        #region 【关闭】

        /// <summary>
        /// 关闭载体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Close_Window(object sender, ExecutedRoutedEventArgs e)
        {
            // 如果正在安装，则不允许关闭
            if (!m_BtnNext.IsEnabled)
            {
                // Next is disabled from the moment the progress page appears until the worker
                // finishes, so closing is refused for that whole period.
                return;
            }

            if (KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("MainWindow.IsCancelSetupTip", this), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (m_SetupThread != null)
                {
                    try
                    {
                        m_SetupThread.Abort();
                    }
                    catch
                    { }
                }

                this.Close();
            }
        }
        #endregion

        #region 【安装】

        /// <summary>
        /// 开始安装
        /// </summary>
        private void StartSetup()
        {
            // Creates the chosen folder if it does not exist; DirectoryCopy also creates every
            // folder it needs on its own.
            if (!Directory.Exists(m_OptionsCtrl.FolderPath))
            {
                Directory.CreateDirectory(m_OptionsCtrl.FolderPath);
            }
        }

        #region 【文件复制】

        /// <summary>
        /// Recursive copy: it copies the files at this level first, overwriting existing ones, and
        /// for each one records the destination path and posts a progress tick; it then recurses
        /// into each subfolder. A missing source folder copies nothing.
        /// </summary>
        private void DirectoryCopy(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                // 避免极端情况
                return;
            }

            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            var files = Directory.GetFiles(sourceDir);
            foreach (var item in files)
            {
                FileInfo fi = new FileInfo(item);

                // 赋值之前重新给文件恢复操作权限
                if (File.Exists(Path.Combine(targetDir, fi.Name)))
                {
                    // File.Copy with overwrite fails on a read-only destination, so its attributes
                    // are reset first.
                    File.SetAttributes(Path.Combine(targetDir, fi.Name), FileAttributes.Normal);
                }

                // Copying keeps the source attributes, so a read-only source would give a
                // read-only target that a later reinstall could not overwrite.
                File.SetAttributes(item, FileAttributes.Normal);
                File.Copy(item, targetDir + "\\" + fi.Name, true);

                // 保存拷贝的文件
                m_CopyFileList.Add(Path.Combine(targetDir, fi.Name));

                // fi is declared inside the loop, so each posted message shows its own file name
                // rather than the last one.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_SetupProgressCtrl.SetProgressValue(1, MultiLanguageHelper.GetMultiLanguage("MainWindow.Copying", this) + fi.FullName);
                }));
            }

            var folders = Directory.GetDirectories(sourceDir);
            foreach (var item in folders)
            {
                // Removing the source prefix keeps the relative part. For example, with source
                // "X\ApplicationFile\" and item "X\ApplicationFile\Config", the result is
                // "D:\App\" + "Config". One level deeper, source "X\ApplicationFile\Config" and
                // item "...\Config\Lang" give "D:\App\Config" + "\Lang".
                string destDir = targetDir + item.Remove(0, sourceDir.Length);
                DirectoryCopy(item, destDir);
            }
        }
        #endregion

        #region 记录设置信息

        /// <summary>
        /// 记录设置信息
        /// </summary>
        /// <param name="targetDir"></param>
        private void CopySetupInfo(string targetDir)
        {
            // Copies setup.json from App.StartUpPath into the target when it exists; a copy
            // failure is ignored.
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            try
            {
                string sourcePath = System.IO.Path.Combine(App.StartUpPath, "setup.json");
                if (File.Exists(sourcePath))
                {
                    File.Copy(sourcePath, System.IO.Path.Combine(targetDir, "setup.json"), true);
                }
            }
            catch (Exception)
            { }
        }

        #endregion

        #region 【计算复制文件总数，用于进度条 ShowProgress】

        /// <summary>
        /// 计算复制的文件个数，用于初始化进度条
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="fileCount"></param>
        private void GetFileCount(string sourceDir, ref int fileCount)
        {
            // Walks the tree the same way DirectoryCopy does, so the total matches the number of
            // progress ticks from the copy; a missing folder adds 0.
            if (!Directory.Exists(sourceDir))
            {
                // 避免极端情况
                return;
            }

            var files = Directory.GetFiles(sourceDir);
            fileCount += files.Length;

            var folders = Directory.GetDirectories(sourceDir);
            foreach (var item in folders)
            {
                GetFileCount(item, ref fileCount);
            }
        }
        #endregion
        #endregion

        #region 【服务】

        #region 【启动 > 停止】

        /// <summary>
        /// 启动服务
        /// </summary>
        private void StartServer()
        {
            // Drives a hidden cmd through redirected input: it sets the service to start
            // automatically, starts it, then sends exit so that WaitForExit can return. Any
            // failure is ignored.
            try
            {
                System.Diagnostics.Process CmdProcess = new System.Diagnostics.Process();
                CmdProcess.StartInfo.FileName = "cmd.exe";
                CmdProcess.StartInfo.UseShellExecute = false;
                CmdProcess.StartInfo.RedirectStandardInput = true;
                CmdProcess.StartInfo.RedirectStandardOutput = true;
                CmdProcess.StartInfo.CreateNoWindow = true;
                CmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                CmdProcess.Start();

                CmdProcess.StandardInput.WriteLine("sc config C2000Service start=auto");
                CmdProcess.StandardInput.WriteLine("sc start C2000Service");
                CmdProcess.StandardInput.WriteLine("exit");

                CmdProcess.WaitForExit();
                CmdProcess.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        private void StopServer()
        {
            // Runs before the copy so that files held by the running service can be overwritten;
            // errors, such as the service not being installed, are ignored.
            try
            {
                System.Diagnostics.Process CmdProcess = new System.Diagnostics.Process();
                CmdProcess.StartInfo.FileName = "cmd.exe";
                CmdProcess.StartInfo.UseShellExecute = false;
                CmdProcess.StartInfo.RedirectStandardInput = true;
                CmdProcess.StartInfo.RedirectStandardOutput = true;
                CmdProcess.StartInfo.CreateNoWindow = true;
                CmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                CmdProcess.Start();

                // This waits for cmd to end before copying. net stop waits until the service has
                // stopped before returning.
                CmdProcess.StandardInput.WriteLine("net stop C2000Service");
                CmdProcess.StandardInput.WriteLine("exit");

                // 同步等待
                CmdProcess.WaitForExit();
                CmdProcess.Close();
            }
            catch
            { }
        }
        #endregion

        #region 【安装 > 卸载】
        /// <summary>
        /// Runs "C2000Service.exe install" with the target's server or serverX64 subfolder as
        /// working directory; the caller checks the result with ServiceExists, because any failure
        /// here is swallowed.
        /// </summary>
        private void InstallServer(string targetDir)
        {
            try
            {
                string strSubFolder = @"\server\";
                if (Environment.Is64BitOperatingSystem)
                {
                    strSubFolder = @"\serverX64\";
                }

                System.Diagnostics.Process CmdProcess = new System.Diagnostics.Process();
                CmdProcess.StartInfo.FileName = "cmd.exe";
                CmdProcess.StartInfo.UseShellExecute = false;
                CmdProcess.StartInfo.RedirectStandardInput = true;
                CmdProcess.StartInfo.RedirectStandardOutput = true;
                CmdProcess.StartInfo.CreateNoWindow = true;
                CmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                CmdProcess.StartInfo.WorkingDirectory = targetDir + strSubFolder;
                CmdProcess.Start();
                CmdProcess.StandardInput.WriteLine("C2000Service.exe install");
                CmdProcess.StandardInput.WriteLine("exit");

                CmdProcess.WaitForExit();
                CmdProcess.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// Runs the existing executable's uninstall command from path, the folder found by
        /// GetWindowsServiceInstallPath.
        /// </summary>
        private void UnInstallServer(string path)
        {
            try
            {
                System.Diagnostics.Process CmdProcess = new System.Diagnostics.Process();
                CmdProcess.StartInfo.FileName = "cmd.exe";
                CmdProcess.StartInfo.UseShellExecute = false;
                CmdProcess.StartInfo.RedirectStandardInput = true;
                CmdProcess.StartInfo.RedirectStandardOutput = true;
                CmdProcess.StartInfo.CreateNoWindow = true;
                CmdProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                CmdProcess.StartInfo.WorkingDirectory = path;
                CmdProcess.Start();
                CmdProcess.StandardInput.WriteLine("C2000Service.exe uninstall");
                CmdProcess.StandardInput.WriteLine("exit");

                CmdProcess.WaitForExit();
                CmdProcess.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// Reads the service's ImagePath, removes quotes and returns the parent folder. For
        /// example, "\"C:\Old\server\C2000Service.exe\"" gives "C:\Old\server". It returns "" when
        /// the key or the value is missing.
        /// </summary>
        private string GetWindowsServiceInstallPath(string ServiceName)
        {
            string key = @"SYSTEM\CurrentControlSet\Services\" + ServiceName;
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key);
            //若该服务存在
            if (rkey != null)
            {
                //获取其安装路径
                object ImagePath = rkey.GetValue("ImagePath");

                if (ImagePath != null)
                {
                    FileInfo fi = new FileInfo(ImagePath.ToString().Replace("\"", string.Empty));
                    return fi.Directory.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// 服务是否存在
        /// </summary>
        /// <returns></returns>
        private bool ServiceExists()
        {
            // Only checks that the service's registry key exists; it says nothing about whether
            // the service runs.
            string key = @"SYSTEM\CurrentControlSet\Services\C2000Service";
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key);
            if (rkey != null)
            {
                rkey.Close();
                return true;
            }

            return false;
        }
        #endregion
        #endregion

        #region 【快捷方式】

        /// <summary>
        /// 创建一个开始菜单快捷方式
        /// </summary>
        /// <param name="path"></param>
        private void CreateStartMenuShortcut(string path)
        {
            // Builds a Programs subfolder with the localized name, adds an uninstall link, then
            // adds one link per startMenu entry. Target and icon are path + name + ".exe", so path
            // must end with a backslash. The first failure silently skips every remaining link.
            SetupInfo si = App.SetupInfo;

            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                string startMenuPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\" + MultiLanguageHelper.GetMultiLanguage("MainWindow.StartMenuShortcutName", this);

                if (!System.IO.Directory.Exists(startMenuPath))
                {
                    System.IO.Directory.CreateDirectory(startMenuPath);
                }

                // 添加卸载程序
                IWshRuntimeLibrary.IWshShortcut uninstallShortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + "\\" + MultiLanguageHelper.GetMultiLanguage("MainWindow.Uninstall", this) + ".lnk");
                uninstallShortcut.TargetPath = path + "Uninstall.exe";
                uninstallShortcut.WorkingDirectory = path;
                uninstallShortcut.WindowStyle = 1;
                uninstallShortcut.Description = MultiLanguageHelper.GetMultiLanguage("MainWindow.UninstallLanraBex", this);
                uninstallShortcut.IconLocation = path + "Uninstall.exe";
                uninstallShortcut.Save();

                foreach (ShortcutInfo info in si.shortcut.startMenu)
                {
                    string str = MultiLanguageHelper.GetMultiLanguage(info.name);
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + "\\" + str + ".lnk");

                    // For example, target "Foo" with path "D:\App\" gives "D:\App\Foo.exe".
                    shortcut.TargetPath = string.Format(@"{0}{1}.exe", path, info.target);
                    shortcut.WorkingDirectory = path;
                    shortcut.WindowStyle = 1;
                    shortcut.Description = str;
                    shortcut.IconLocation = string.Format(@"{0}{1}.exe", path, info.Icon);
                    shortcut.Save();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 创建桌面快捷方式
        /// </summary>
        /// <param name="path"></param>
        private void CreateDesktopShortcut(string path)
        {
            // Creates one desktop link per desktop entry in App.SetupInfo, built the same way as
            // the start menu links; any failure stops the rest.
            SetupInfo si = App.SetupInfo;

            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                string startMenuPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop); //桌面路径    

                if (!System.IO.Directory.Exists(startMenuPath))
                {
                    System.IO.Directory.CreateDirectory(startMenuPath);
                }

                foreach (ShortcutInfo info in si.shortcut.desktop)
                {
                    string str = MultiLanguageHelper.GetMultiLanguage(info.name);
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(startMenuPath + "\\" + str + ".lnk");

                    shortcut.TargetPath = string.Format(@"{0}{1}.exe", path, info.target);
                    shortcut.WorkingDirectory = path;
                    shortcut.WindowStyle = 1;
                    shortcut.Description = str;

                    // setup.ico is copied from Resource\ApplicationFile\Images into target\Images,
                    // so that icon is used when present and the entry's executable icon otherwise.
                    string icon = Path.Combine(path, "Images", "setup.ico");
                    if (File.Exists(icon))
                    {
                        shortcut.IconLocation = icon;
                    }
                    else
                    {
                        shortcut.IconLocation = string.Format(@"{0}{1}.exe", path, info.Icon);
                    }
                    shortcut.Save();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 删除快捷方式
        /// </summary>
        private void DeleteShortcut()
        {
            // Removes the desktop link named after m_LanraBexToolText and the whole start menu
            // folder; any error is ignored.
            try
            {
                //桌面路径    
                string startMenuPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + m_LanraBexToolText + ".lnk";
                if (File.Exists(startMenuPath))
                {
                    System.IO.File.Delete(startMenuPath);
                }

                startMenuPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\" + MultiLanguageHelper.GetMultiLanguage("MainWindow.StartMenuShortcutName",this);
                if (Directory.Exists(startMenuPath))
                {
                    var files = Directory.GetFiles(startMenuPath);
                    foreach (var item in files)
                    {
                        File.Delete(item);
                    }
                    // Files are deleted first because a non-recursive Directory.Delete fails on a
                    // folder that is not empty; a subfolder would still make it fail.
                    Directory.Delete(startMenuPath);
                }
            }
            catch
            { }

        }
        #endregion

        #region 【注册表】

        /// <summary>
        /// 编辑注册表
        /// </summary>
        /// <param name="path"></param>
        private void EditRegistry(string path)
        {
            // Writes the Add/Remove Programs entry under HKLM Uninstall, using si.general.regKey
            // as the subkey name; any failure, such as missing write access, is ignored.
            SetupInfo si = App.SetupInfo;

            try
            {
                string unreg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(unreg, true);
                RegistryKey newKey;

                // When the key is new, it is created and also given DisplayIcon; an existing key
                // only has its other four values updated.
                if ((newKey = regKey.OpenSubKey(si.general.regKey, true)) == null)
                {
                    //Create key  
                    regKey.CreateSubKey(si.general.regKey);

                    newKey = regKey.OpenSubKey(si.general.regKey, true);
                    newKey.SetValue("UninstallString", path + "Uninstall.exe");
                    newKey.SetValue("DisplayName", m_LanraBexToolText);
                    newKey.SetValue("DisplayIcon", path + "Uninstall.exe");
                    newKey.SetValue("DisplayVersion", m_CurrentVersion);
                    newKey.SetValue("Publisher", m_CompanyName);
                }
                else
                {
                    //编辑键值
                    newKey = regKey.OpenSubKey(si.general.regKey, true);
                    newKey.SetValue("UninstallString", path + "Uninstall.exe");
                    newKey.SetValue("DisplayName", m_LanraBexToolText);
                    newKey.SetValue("DisplayVersion", m_CurrentVersion);
                    newKey.SetValue("Publisher", m_CompanyName);
                }

                newKey.Close();
            }
            catch
            { }
        }
        #endregion

        #region 【保存拷贝的文件】

        /// <summary>
        /// 保存拷贝的文件列表
        /// </summary>
        /// <param name="targetDir">目标目录</param>
        private void SaveCopyFileList(string targetDir)
        {
            // Writes a Config root holding one FilePath element per copied file. The name
            // targetDir + "CopyFile.xml" needs the trailing backslash, and errors reach the
            // worker's catch.
            XDocument doc = new XDocument();
            doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
            var rootNode = new XElement("Config");
            doc.Add(rootNode);

            #region 记录文件

            foreach (string item in m_CopyFileList)
            {
                var node = new XElement("FilePath", item);
                rootNode.Add(node);
            }

            #endregion

            // An existing list is made writable and deleted before the new one is saved.
            if (File.Exists(targetDir + "CopyFile.xml"))
            {
                // 赋值之前重新给文件恢复操作权限
                File.SetAttributes((targetDir + "CopyFile.xml"), FileAttributes.Normal);
                File.Delete(targetDir + "CopyFile.xml");
            }

            doc.Save(targetDir + "CopyFile.xml");
        }
        #endregion

        #region 【Microsoft Visual C++ 2005 Redistributable Package】

        /// <summary>
        /// 安装 Microsoft Visual C++ 2005 Redistributable Package
        /// </summary>
        private bool InstallRuntimeLib()
        {
            // On 64-bit Windows it runs both the IA64 and x64 packages, on 32-bit the x86 one,
            // each with /q and waiting for it in turn; missing files are skipped. It returns false
            // only if an exception occurs.
            try
            {
                List<string> list = new List<string>();
                if (Environment.Is64BitOperatingSystem)
                {
                    list.Add(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Runtime\vcredist_IA64.exe");
                    list.Add(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Runtime\vcredist_x64.exe");
                }
                else
                {
                    list.Add(AppDomain.CurrentDomain.BaseDirectory + @"Resource\Runtime\vcredist_x86.exe");
                }

                foreach (var item in list)
                {
                    if (File.Exists(item))
                    {
                        Process.Start(item, "/q").WaitForExit();
                    }
                }

                return true;
            }
            catch
            {

            }

            return false;
        }

        #endregion


        #endregion
    }
}
