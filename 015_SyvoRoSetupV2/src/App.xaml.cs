/*
 * Starts the setup program. It reads setup.json from the program folder, then looks in the
 * machine's Uninstall registry key for an entry under the configured key name. With no entry, it
 * writes the system culture into the bundled language config, asks the user to pick a language,
 * and opens the main window with an empty path. With an entry, it adopts the installed product's
 * language and offers to run its uninstaller, or else opens the main window on that install's
 * folder. Shutdown stays explicit until a main window exists.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using WelneTro.Utility.MultiLanguage;
using Microsoft.Win32;
using System.Security.Principal;
using WelneTro.DumpHelper;
using Newtonsoft.Json;
using System.Xml.Linq;
using SyvoRo.Uninstall;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the main window once RunApplication creates it. It stays null if the user declines
        /// or setup ends earlier.
        /// </summary>
        private MainWindow m_win = null;

        /// <summary>
        /// Filled by GetSetupInfo from setup.json. GetRegistry reads its general.regKey, so it must
        /// be set before that call.
        /// </summary>
        public static SetupInfo SetupInfo { get; private set; }

        public static string StartUpPath { get; private set; }

        /// <summary>
        /// 应用程序启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Under the default OnLastWindowClose mode, closing the message boxes or the language
            // dialog shown before the main window would end the application.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            string setupPath = AppDomain.CurrentDomain.BaseDirectory;
            App.StartUpPath = setupPath;
            GetSetupInfo(setupPath);
            // GetSetupInfo swallows errors, so a missing, unreadable or invalid setup.json leaves
            // this null, and setup ends without any message.
            if (SetupInfo == null)
            {
                this.Shutdown();
                return;
            }
            // An empty result means no earlier install was found, or that the lookup failed.
            string uninstallPath = GetRegistry();
            if (string.IsNullOrEmpty(uninstallPath))
            {
                string sysLang = System.Globalization.CultureInfo.CurrentCulture.Name;
                // Writes a culture name such as zh-CN into the config file before the
                // multi-language provider below is initialised. The dialog in SelectedLanguage may
                // still replace it.
                ChangeLanguageV2(sysLang);
            }

            // 不使用硬件加速
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());
            new PathService(setupPath + @"Resource\ApplicationFile\");
            if (!string.IsNullOrEmpty(uninstallPath))
            {
                // The argument is the uninstall command path. Its folder is searched for
                // Language\LanguageConfig.xml, so the prompt below appears in the installed
                // product's language.
                GetPreinstallLanguage(uninstallPath);
                // Yes runs the existing uninstaller and ends this setup. No continues setup
                // against the installed folder.
                if (KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("App.SetupTip", this), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // UninstallString is treated as a plain file path. A value that carries quotes
                    // or arguments does not pass File.Exists and goes to the else branch.
                    if (File.Exists(uninstallPath))
                    {
                        Process.Start(uninstallPath);
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("App.UninstallFileNotExists", this), "", MessageBoxButton.OK);
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    // The uninstaller's directory is taken as the existing install folder and
                    // passed to the main window.
                    FileInfo fi = new FileInfo(uninstallPath);
                    RunApplication(fi.DirectoryName);
                }
            }
            else
            {
                // SelectedLanguage has already called Shutdown when it returns false, so this only
                // returns. In that case the dump registration below is skipped.
                if (!SelectedLanguage())
                {
                    return;
                }
                RunApplication("");
            }
            // Also reached after Shutdown is requested in the branches above, because calling
            // Shutdown does not leave this method.
            DumpHelper.GetDumpInstance().RegisterApplication(Current);
        }

        /// <summary>
        /// Leaves SetupInfo untouched when the file is absent and swallows read or JSON errors, so
        /// the caller checks SetupInfo for null instead.
        /// </summary>
        private void GetSetupInfo(string startUpPath)
        {
            try
            {
                string setupJsonPath = Path.Combine(startUpPath, "setup.json");
                if (File.Exists(setupJsonPath))
                {
                    using (FileStream fs = new FileStream(setupJsonPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // StreamReader still detects a byte order mark by default, so files with
                        // or without a BOM both decode as UTF-8.
                        using (StreamReader sr = new StreamReader(fs, new UTF8Encoding(false)))
                        {
                            SetupInfo = JsonConvert.DeserializeObject<SetupInfo>(sr.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 启动应用程序
        /// </summary>
        private void RunApplication(string path)
        {
            bool show = true;
            // Non-administrators are asked whether to continue. No ends the application; Yes, or
            // being an administrator, goes on to open the window.
            if (!this.IsPCAdministrator)
            {
                if (KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RunTip"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    show = false;
                }
            }
            if (show)
            {
                // An empty or null path reaches MainWindow as an empty string.
                if (string.IsNullOrEmpty(path))
                {
                    m_win = new MainWindow("");
                }
                else
                {
                    m_win = new MainWindow(path);
                }
                Application.Current.MainWindow = m_win;
                // Switching mode only after the main window is assigned makes closing that window
                // end the process. This replaces the explicit mode set at startup.
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
                m_win.Show();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Checks whether the current token belongs to the built-in Administrators group. Any
        /// exception during the check gives false.
        /// </summary>
        private bool IsPCAdministrator
        {
            get
            {
                bool isAdmin = false;
                WindowsIdentity user = WindowsIdentity.GetCurrent(TokenAccessLevels.AllAccess);
                try
                {
                    if (user != null)
                    {
                        WindowsPrincipal principal = new WindowsPrincipal(user);
                        SecurityIdentifier administratorRole = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        isAdmin = principal.IsInRole(administratorRole);
                    }
                }
                catch { }
                return isAdmin;
            }
        }

        //获取我的注册表信息
        private string GetRegistry()
        {
            // Searches only the local machine hive and returns the UninstallString of the subkey
            // named by general.regKey, or an empty string.
            SetupInfo setupInfo = App.SetupInfo;
            string uninstallPath = "";
            try
            {
                const string registryKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                // The key is opened read-only. If access is denied, the exception is swallowed and
                // the product is reported as not installed.
                RegistryKey currentUserKey = Registry.LocalMachine.OpenSubKey(registryKeyPath, false);
                // A null general section or regKey throws here. The exception is swallowed, so the
                // result stays empty.
                if (currentUserKey.OpenSubKey(setupInfo.general.regKey, false) != null)
                {
                    RegistryKey myregKey = currentUserKey.OpenSubKey(setupInfo.general.regKey, false);
                    // The "" default makes a missing value come back as empty rather than null.
                    uninstallPath = myregKey.GetValue("UninstallString", "").ToString();
                    myregKey.Close();
                }
            }
            catch
            {
            }
            return uninstallPath;
        }

        /// <summary>
        /// 弹出界面显示语言
        /// </summary>
        /// <returns></returns>
        private bool SelectedLanguage()
        {
            LanguageSelectDialog dialog;
            bool isContinue = false;
            dialog = new LanguageSelectDialog();
            // Returns true only when the dialog is confirmed and ChangeLanguage succeeds. Both
            // failure cases request Shutdown here, so the caller just stops.
            if (dialog.ShowDialog() == true)
            {
                string sLan = dialog.LanguageSelected;
                bool bRes = ChangeLanguage(sLan);
                if (!bRes)
                {
                    this.Shutdown();
                    return false;
                }
                isContinue = true;
            }
            else
            {
                this.Shutdown();
                return false;
            }
            return isContinue;
        }

        /// <summary>
        /// 切换语言，防止弹出提示未安装的文件提示
        /// </summary>
        /// <returns></returns>
        private bool ChangeLanguage(string curLan)
        {
            bool flag = false;
            string languageConfigXmlFullPath = AppDomain.CurrentDomain.BaseDirectory + @"Resource\ApplicationFile\Language\LanguageConfig.xml";
            try
            {
                LanguageService languageService = new LanguageService();
                // An already matching language counts as success without touching the config.
                if (languageService.CurrentLanguage == curLan)
                {
                    return true;
                }

                // A missing config file returns false, which makes SelectedLanguage end setup.
                if (File.Exists(languageConfigXmlFullPath))
                {
                    languageService.ChangeLanguage(curLan, true);
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended to the localized failure text, and the method
                // then returns false.
                KMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("App.ChangeSetupLanguageFaile", this) + ex.Message,
                    MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.OK);
            }
            return flag;
        }

        /// <summary>
        /// 切换语言，防止弹出提示未安装的文件提示
        /// </summary>
        /// <returns></returns>
        private bool ChangeLanguageV2(string curLan)
        {
            // Runs before the multi-language provider is initialised and edits the XML directly,
            // writing only when the stored value differs. Errors are swallowed and give false.
            bool flag = false;
            string languageConfigXmlFullPath = AppDomain.CurrentDomain.BaseDirectory + @"Resource\ApplicationFile\Language\LanguageConfig.xml";
            try
            {
                if (File.Exists(languageConfigXmlFullPath))
                {
                    // Opened read-write so the same stream can be rewritten in place.
                    using (FileStream fs = new FileStream(languageConfigXmlFullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        XDocument doc = XDocument.Load(fs);
                        // A missing languages element or currentLangauge attribute throws. That
                        // exception is swallowed and the method returns false.
                        XElement langEl = doc.Root.Element("languages");
                        if (langEl.Attribute("currentLangauge").Value != curLan)
                        {
                            langEl.SetAttributeValue("currentLangauge", curLan);
                            // Rewinding and truncating before saving keeps leftover bytes of
                            // longer old content from trailing the new document.
                            fs.Seek(0, SeekOrigin.Begin);
                            fs.SetLength(0);
                            doc.Save(fs);
                        }
                    }
                    // Set even when no write was needed, so true means the file exists and holds
                    // the requested value.
                    flag = true;
                }
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// 获取安装包自带的语言
        /// </summary>
        /// <param name="startUpPath"></param>
        private void GetPreinstallLanguage(string startUpPath)
        {
            string languageConfigXmPath = Path.Combine(Path.GetDirectoryName(startUpPath), "Language", "LanguageConfig.xml");
            try
            {
                if (File.Exists(languageConfigXmPath))
                {
                    LanguageService languageService = new LanguageService();
                    string languAge = languageService.CurrentLanguage;
                    using (FileStream fs = new FileStream(languageConfigXmPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XDocument doc = XDocument.Load(fs);
                        languAge = doc.Root.Element("languages").Attribute("currentLangauge").Value;
                    }

                    // The setup's own language changes only when it differs from the installed
                    // one. Any error leaves the setup language as it was.
                    if (languageService.CurrentLanguage == languAge)
                    {
                        return;
                    }
                    languageService.ChangeLanguage(languAge, true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
