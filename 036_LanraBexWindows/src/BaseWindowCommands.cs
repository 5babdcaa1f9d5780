/*
 * Holds three shared routed commands for closing, maximizing or restoring, and minimizing a
 * window, each created once with a localized display text.
 */
namespace LanraBex.Windows
{
    using System.Windows.Input;
    using WelneTro.Utility.MultiLanguage;

    /// <summary>
    /// 窗口命令
    /// </summary>
    public static class BaseWindowCommands
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        static BaseWindowCommands()
        {
            // The static constructor runs once, so each command's Text is the localized string
            // fetched when this class is first used; a later language switch does not change it.
            CloseWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Close"),
                                              "CloseWindow",
                                              typeof(BaseWindowCommands));
            // Each command is identified by its name together with this owner type, which command
            // bindings match against.
            MaxWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Max"),
                                            "MaxWindow",
                                            typeof(BaseWindowCommands));
            MinWindow = new RoutedUICommand(MultiLanguageHelper.GetMultiLanguage("Common.Min"),
                                            "MinWindow",
                                            typeof(BaseWindowCommands));
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public static RoutedUICommand CloseWindow { get; private set; }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        public static RoutedUICommand MinWindow { get; private set; }

        /// <summary>
        /// 最大化/还原窗口
        /// </summary>
        public static RoutedUICommand MaxWindow { get; private set; }
    }
}
