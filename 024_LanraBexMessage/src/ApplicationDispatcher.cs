using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LanraBex.Message
{
    /// <summary>
    /// 有WPF应用程序时在其界面线程上异步执行；没有时（服务、控制台程序、无WPF的运行时）在当前线程直接执行
    /// </summary>
    internal static class ApplicationDispatcher
    {
        public static void BeginInvoke(Action action)
        {
            // 未加载PresentationFramework就不会有WPF应用程序，此时不触及WPF类型
            if (!IsPresentationFrameworkLoaded() || !BeginInvokeOnApplication(action))
            {
                action();
            }
        }

        private static bool IsPresentationFrameworkLoaded()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == "PresentationFramework")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 单独成方法，只有在已加载WPF时才编译执行
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool BeginInvokeOnApplication(Action action)
        {
            Application application = Application.Current;
            if (application == null)
            {
                return false;
            }
            application.Dispatcher.BeginInvoke(action);
            return true;
        }
    }
}
