using System;
using System.Windows;
using Tool.Framework;
using LanraBex.GPRSDTUTool.Controls;

namespace LanraBex.GPRSDTUTool
{
    /// <summary>
    /// GPRS DTU 工具的启动：框架窗口(002)显示GPRSDTUControl，窗口关闭时程序退出
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            FrameworkWindow.LoadStyle();
            FrameworkWindow window = new FrameworkWindow();
            window.SetContent(new GPRSDTUControl(window));
            app.Run(window);
        }
    }
}
