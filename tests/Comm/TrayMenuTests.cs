using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using WelneTro.BaseService;
using Xunit;

namespace Tests.Comm
{
    /// <summary>
    /// The service's tray menu. Windows Forms: under Mono it needs a display (e.g. xvfb-run). The
    /// test project has no Windows Forms reference, so the menu strip is reached by reflection, and
    /// every Windows Forms object is made on the tray app's own thread.
    /// </summary>
    public class TrayMenuTests
    {
        private class CountCommand : WelneTro.BaseService.ICommand
        {
            public int Count;
            public void Execute() { Count++; }
            public Icon Icon { get { return null; } }
        }

        private class ExitAppCommand : WelneTro.BaseService.ICommand
        {
            public void Execute() { BaseServiceApp.SingleInstance.ExitApplication(); }
            public Icon Icon { get { return BaseServiceApp.SingleInstance.ExitIcon; } }
        }

        private static object Get(object target, string property)
        {
            return target.GetType().GetProperty(property).GetValue(target, null);
        }

        private static void Click(object item)
        {
            item.GetType().GetMethod("PerformClick").Invoke(item, null);
        }

        [Fact]
        public void TrayMenu_ItemsRunTheirCommands_AndExitEndsTheApp()
        {
            Assert.False(Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")),
                "Windows Forms under Mono needs a display: run the tests under xvfb-run");

            var setting = new CountCommand();
            var menu = new WelneTro.BaseService.ContextMenu();
            menu.Add("Setting", setting);
            menu.Add("Exit", new ExitAppCommand());

            Exception error = null;
            string[] texts = null;
            IList items = null;
            SynchronizationContext uiContext = null;
            var ready = new ManualResetEventSlim();
            var uiThread = new Thread(() =>
            {
                try
                {
                    object strip = typeof(WelneTro.BaseService.ContextMenu).GetMethod("CreateMenu").Invoke(menu, null);
                    items = (IList)Get(strip, "Items");
                    texts = new[] { (string)Get(items[0], "Text"), (string)Get(items[1], "Text") };
                    Click(items[0]);
                    // the menu installed the Windows Forms context, so a post runs a click on this
                    // thread inside the tray app's message loop, as a user's click would
                    uiContext = SynchronizationContext.Current;
                    ready.Set();
                    BaseServiceApp.SingleInstance.Run(SystemIcons.Application, "service", menu);
                }
                catch (Exception ex)
                {
                    error = ex;
                    ready.Set();
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();

            Assert.True(ready.Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(error);
            Assert.Equal(new[] { "Setting", "Exit" }, texts);
            Assert.Equal(1, setting.Count);

            uiContext.Post(_ => Click(items[1]), null);
            Assert.True(uiThread.Join(TimeSpan.FromSeconds(10)), "the tray app did not exit");
            Assert.Null(error);
        }
    }
}
