using System;
using System.Windows;
using LanraBex.DeviceManager;
using LanraBex.Framework;
using LanraBex.Windows;
using LanraBex.Windows.Dialog;

namespace LanraBex.FrameworkApp
{
    /// <summary>
    /// LanraBex框架程序的启动：创建框架主窗口，在其加载后的自动登录之前加入设备管理页(设备树订阅登录，
    /// 树的菜单从该页所在的程序集创建；显示帮助时帮助页在前)，主窗口关闭时程序退出
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            FrameworkWindow window = new FrameworkWindow();
            if (SystemSettingDialog.s_IsShowHelp)
            {
                window.AddTabWindow(new HelpTabWindow());
            }
            window.AddTabWindow(new DeviceManagerTabWindow());
            app.Run(window);
        }
    }
}
