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
using LanraBex.DeviceAPI.RFID;
using LanraBex.Entity;
using LanraBex.Entity.NoSerialization;
using LanraBex.Message;
using LanraBex.Setting;
using WelneTro.FlashControl;
using WelneTro.HelpManager;
using WelneTro.TreeView;
using LanraBex.Windows.Common;
using LanraBex.Windows.ControlGroup;
using LanraBex.Windows;
using LanraBex.Windows.DataManager;
using LanraBex.Windows.DataManager.Common;
using LanraBex.Windows.Setting;
using LanraBex.Windows.Setting.AutoUpgrade;
using LanraBex.Windows.Setting.Bluetooth;
using LanraBex.Windows.Setting.Display;
using LanraBex.Windows.Setting.Ethernet;
using LanraBex.Windows.Setting.GPS;
using LanraBex.Windows.Setting.GPS.AGPS;
using LanraBex.Windows.Setting.Gsm;
using LanraBex.Windows.Setting.IO;
using LanraBex.Windows.Setting.LCM;
using LanraBex.Windows.Setting.LEDs;
using LanraBex.Windows.Setting.LogSetting;
using LanraBex.Windows.Setting.Periodic;
using LanraBex.Windows.Setting.Records;
using LanraBex.Windows.Setting.RF.ISO14443A;
using LanraBex.Windows.Setting.RF.LF125KHZ;
using LanraBex.Windows.Setting.RF.LF134KHZ;
using LanraBex.Windows.Setting.RF.LF13MHZ;
using LanraBex.Windows.Setting.RF.UH900MHZ;
using LanraBex.Windows.Setting.SDCard;
using LanraBex.Windows.Setting.SIM;
using LanraBex.Windows.Setting.TestTool;
using LanraBex.Windows.Setting.User;
using LanraBex.Windows.Setting.Wifi;
using LanraBex.Windows.Setting.Wifi.TEK;
using LanraBex.Windows.Setting.Wifi.TEK.Simcom;
using LanraBex.Windows.Setting.IRIDIUM;

namespace LanraBex.Windows
{
    public static class BaseWindowCommands
    {
        /// <summary>
        /// Labels are looked up once, when the class is first used. A language switch after that
        /// does not change the command text.
        /// </summary>
        static BaseWindowCommands()
        {
            // The second argument is the command name and must stay unique, because bindings and
            // XAML refer to these commands by name.
            CloseWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Close"), "CloseWindow", typeof(BaseWindowCommands));
            MaxWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Max"), "MaxWindow", typeof(BaseWindowCommands));
            MinWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Min"), "MinWindow", typeof(BaseWindowCommands));
        }

        /// <summary>
        /// Setters are private, so the instances never change after the static constructor runs.
        /// Bindings that compare command instances keep matching.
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
        /// The new state comes first and the previous state second. Swapping the arguments at a
        /// call site would invert the reported transition without any compile error.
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
