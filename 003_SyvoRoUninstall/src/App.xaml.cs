/*
 * Starts the uninstaller. It sets up translation and asks for confirmation when the process lacks
 * administrator rights. It then loads setup.json from the program folder into the shared static
 * SetupInfo, and only after that creates and shows MainWindow. Declining the prompt or failing to
 * load the configuration shuts the application down without a main window.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Windows;
using Newtonsoft.Json;
using WelneTro.Utility.MultiLanguage;

namespace SyvoRo.Uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private MainWindow m_win;
        /// <summary>
        /// Shared configuration, assigned only in GetSetupInfo. It stays null when setup.json is
        /// absent, fails to load or deserializes to null, and that stops startup.
        /// </summary>
        public static SetupInfo SetupInfo { get; private set; }

        /// <summary>
        /// 启动完成后事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string sysPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // Translation must be initialized before the first GetMultiLanguage call, which the
            // administrator prompt below can make.
            WelneTro.Utility.MultiLanguage.MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());//翻译使用
            var pathService = new PathService(System.AppDomain.CurrentDomain.BaseDirectory);

            bool isStart = true;
            // A run without admin rights is not refused outright: the user may continue, and only
            // choosing No cancels startup.
            if (!this.IsPCAdministrator)
            {
                if (KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RunTip"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    isStart = false;
                }
            }

            if (isStart)
            {
                this.GetSetupInfo(sysPath);
                // Returning here also skips the dump registration at the end of this method.
                if (SetupInfo == null)
                {
                    this.Shutdown();
                    return;
                }

                this.m_win = new MainWindow();
                Application.Current.MainWindow = this.m_win;
                // With OnMainWindowClose, closing MainWindow ends the application even if other
                // windows are still open.
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
                this.m_win.Show();
            }
            else
            {
                Application.Current.Shutdown();
            }

            WelneTro.DumpHelper.DumpHelper.GetDumpInstance().RegisterApplication(Application.Current);//注册Dump
        }

        /// <summary>
        /// 获取是否管理员运行
        /// </summary>
        private bool IsPCAdministrator
        {
            get
            {
                bool isAdmin = false;
                // Tests the current token for membership in the built-in Administrators group. Any
                // exception is swallowed and reported as not admin.
                WindowsIdentity id = WindowsIdentity.GetCurrent(TokenAccessLevels.AllAccess);
                try
                {
                    if (id != null)
                    {
                        WindowsPrincipal userPrincipal = new WindowsPrincipal(id);

                        SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        isAdmin = userPrincipal.IsInRole(sid);
                    }
                }
                catch { }

                return isAdmin;
            }
        }

        /// <summary>
        /// 获取安装配置信息
        /// </summary>
        private void GetSetupInfo(string startUpPath)
        {
            try
            {
                var configFilePath = Path.Combine(startUpPath, "setup.json");
                // A missing file leaves SetupInfo unassigned, so the caller sees null and shuts
                // down.
                if (File.Exists(configFilePath))
                {
                    using (FileStream fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs, new System.Text.UTF8Encoding(false)))
                        {
                            var jsonText = sr.ReadToEnd();
                            App.SetupInfo = JsonConvert.DeserializeObject<SetupInfo>(jsonText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a read or parse error the user sees the localized prefix followed by the
                // exception text, and SetupInfo is not assigned.
                KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("App.ReadSetupConfigFail") + ex.Message);
            }
        }
    }
}
