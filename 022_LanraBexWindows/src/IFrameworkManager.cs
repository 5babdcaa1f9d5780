using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Windows
{
    public interface IFrameworkManager
    {
        /// <summary>
        /// The close button is hidden unless the caller asks for it.
        /// </summary>
        void AddTabWindow(ITabWindow window, Visibility closeButtonVisibility = Visibility.Collapsed);
        void DeleteTabWindow(TabItem tabItem);
        ITabWindow GetTabWindow(int index);
        /// <summary>
        /// The workstation servers' connections and object tree the screens work on.
        /// </summary>
        SyvoRo.Data.ServerManager ServerManager { get; }
    }
}
