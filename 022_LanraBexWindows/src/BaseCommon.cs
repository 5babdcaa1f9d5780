/*
 * Defines shared routed commands for closing, maximizing and minimizing a window, with localized
 * display text. It also defines an event-args type that carries a window's new and previous
 * UiWindowState together.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneTro.WindowsAPI;
using WelneTro.Utility.MultiLanguage;
using System.Linq.Expressions;
using System.Windows.Controls.Primitives;
using LanraBex.DataTest;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Message;
using WelneTro.HelpManager;
using WelneTro.TreeView;
using LanraBex.Windows.Common;
using LanraBex.Windows;

namespace LanraBex.Windows
{
    public static class BaseWindowCommands
    {
        /// <summary>
        /// The command texts are looked up through MultiLanguageHelper once, when this static
        /// constructor runs before the class is first used.
        /// </summary>
        static BaseWindowCommands()
        {
            // The second argument is the command name and the third is the owner type, and WPF
            // identifies the command by these two together.
            CloseWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Close"), "CloseWindow", typeof(BaseWindowCommands));
            MaxWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Max"), "MaxWindow", typeof(BaseWindowCommands));
            MinWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Min"), "MinWindow", typeof(BaseWindowCommands));
        }

        /// <summary>
        /// Private setters leave the static constructor as the only place that assigns these
        /// commands.
        /// </summary>
        public static RoutedUICommand CloseWindow { get; private set; }
        public static RoutedUICommand MinWindow { get; private set; }
        public static RoutedUICommand MaxWindow { get; private set; }
    }
}

namespace LanraBex.Windows
{
    public class UiWindowStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both states are fixed at construction, and their private setters stop code outside the
        /// class from changing them.
        /// </summary>
        public UiWindowStateChangedEventArgs(UiWindowState newWindowState, UiWindowState previousWindowState)
        {
            this.NewWindowState = newWindowState;
            this.PreviousWindowState = previousWindowState;
        }



        public UiWindowState NewWindowState { get; private set; }
        public UiWindowState PreviousWindowState { get; private set; }
    }
}
