/*
 * Runs a single WPF watcher per name: the first command-line argument names a system-wide
 * semaphore, and only the process that creates that semaphore runs the application. At startup the
 * name is passed to the shared client manager, which listens for clients under it.
 */
using System;
using System.Threading;
using System.Windows;

namespace WelneTro.ProcessWatcher
{
    public class App : Application
    {
        #region Methods

        [STAThread]
        public static void Main(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                string PWatcherName = args[0];

                if (!string.IsNullOrEmpty(PWatcherName))
                {
                    bool createNew;
                    // createNew is false when a semaphore with this name already exists, so a
                    // second launch with the same argument returns from Main without running.
                    Semaphore rSemaphore = new Semaphore(1, 1, PWatcherName, out createNew);

                    if (createNew)
                    {
                        new App() { PWatcherName = PWatcherName }.Run();                       
                    }

                    // Keeps the semaphore object reachable until Run returns, so the named object
                    // stays in place for the whole run.
                    GC.KeepAlive(rSemaphore);
                }
            }
        }
        #endregion Methods

        public App()
        {
            this.Startup += App_Startup;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            PWClientManager.SingleInstance.Start(this.PWatcherName);
        }
        

        #region Properties

        public string PWatcherName { get; private set; }

        #endregion Properties
    }
}
