using System;
using System.Windows;
using LanraBex.Framework;

namespace LanraBex.FrameworkApp
{
    /// <summary>
    /// LanraBex框架程序的启动：创建并显示框架主窗口，主窗口关闭时程序退出
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run(new FrameworkWindow());
        }
    }
}
