using System.Collections.Generic;

namespace SyvoRo.Uninstall
{
    /// <summary>
    /// 安装配置信息
    /// </summary>
    public class SetupInfo
    {
        /// <summary>
        /// Property names follow the keys in setup.json. Sections and lists absent from the file
        /// stay null, so callers must check them before use.
        /// </summary>
        public SetupGeneral general { get; set; }

        public SetupShortcut shortcut { get; set; }
    }

    /// <summary>
    /// 基本配置
    /// </summary>
    public class SetupGeneral
    {
        /// <summary>
        /// 注册表名字
        /// </summary>
        public string regKey { get; set; }

        /// <summary>
        /// 程序目录
        /// </summary>
        public string productFolder { get; set; }

        /// <summary>
        /// 启动exe
        /// </summary>
        public List<string> startEXE { get; set; }
    }

    /// <summary>
    /// 快捷方式
    /// </summary>
    public class SetupShortcut
    {
        /// <summary>
        /// 桌面
        /// </summary>
        public List<ShortcutInfo> desktop { get; set; }

        /// <summary>
        /// 开始菜单
        /// </summary>
        public List<ShortcutInfo> startMenu { get; set; }
    }

    /// <summary>
    /// 快捷方式信息
    /// </summary>
    public class ShortcutInfo
    {
        /// <summary>
        /// Each entry describes one shortcut to remove, with its display name, target and icon as
        /// written in setup.json.
        /// </summary>
        public string name { get; set; }

        public string target { get; set; }

        public string Icon { get; set; }
    }
}
