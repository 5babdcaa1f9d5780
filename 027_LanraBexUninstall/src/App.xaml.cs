using System;

using System.Windows;

using System.Windows.Threading;
using WelneTro.Utility.MultiLanguage;
using System.Security.Principal;

using WelneTro.DumpHelper;


namespace LanraBex.Uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private MainWindow m_win;

        //程序启动
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //语言包解析
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());
            PathService ps = new PathService(AppDomain.CurrentDomain.BaseDirectory);
           
            //查看是否具有管理员权限运行
            //验证当前是否具有管理员权限运行，如果没有，则提示用户是否继续运行
            bool isRun = true;
            // Localized strings must be loaded before this point, because the prompt below and
            // MainWindow's field initializers both look them up. A non-administrator can still
            // continue; only No ends the app.
            if ( !IsPCAdministrator)
            {
                if (MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.RunTip"),
                    MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    isRun = false;
                }
            }

            if (isRun)
            {
                m_win = new MainWindow();
                Application.Current.MainWindow = m_win;
                m_win.Show();
            }
            else
            {
                Application.Current.Shutdown();
            }

            //Dump
            DumpHelper.GetDumpInstance().RegisterApplication(Application.Current);
        }

        /// <summary>
        /// 判断当前用户是否为管理员
        /// </summary>
        private bool IsPCAdministrator
        {
            get
            {
                // True only when the current token belongs to the built-in Administrators group.
                // Any failure while checking counts as not administrator.
                bool isAdmin = false;
                WindowsIdentity window = WindowsIdentity.GetCurrent(TokenAccessLevels.AllAccess);
                try
                {
                    if (window != null)
                    {
                        WindowsPrincipal principal = new WindowsPrincipal(window);
                        SecurityIdentifier administratorsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        
                        isAdmin = principal.IsInRole(administratorsGroupSid);

                    }
                }
                catch
                {
                    
                }
                return isAdmin;
            }
        }

    }
}
