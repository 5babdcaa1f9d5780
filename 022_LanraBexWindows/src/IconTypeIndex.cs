namespace LanraBex.Windows
{
    /// <summary>
    /// 文件对话框所用系统图标在 shell32.dll 中的序号
    /// </summary>
    public enum IconTypeIndex
    {
        /// <summary>
        /// 文件
        /// </summary>
        SHIL_LARGE_FILE = 0,
        /// <summary>
        /// 文件夹
        /// </summary>
        SHIL_LARGE_FOLDER = 3,
        /// <summary>
        /// 硬盘
        /// </summary>
        SHIL_LARGE_DRIVE = 8,
        /// <summary>
        /// 我的电脑
        /// </summary>
        SHIL_LARGE_PC = 15,
        /// <summary>
        /// 桌面
        /// </summary>
        SHIL_LARGE_DESKTOP = 34,
        /// <summary>
        /// 视图（Windows 徽标）
        /// </summary>
        SHIL_LARGE_WINLOGO = 44,
        /// <summary>
        /// 向上一级
        /// </summary>
        SHIL_LARGE_UP = 45,
        /// <summary>
        /// 我的文档
        /// </summary>
        SHIL_LARGE_MYDOCS2 = 126,

        // Other spellings callers use for the members above
        Folder = SHIL_LARGE_FOLDER,
        DIRECTORY_CLOSE = SHIL_LARGE_FOLDER,
        Drive = SHIL_LARGE_DRIVE,
        MyComputer = SHIL_LARGE_PC,
        Desktop = SHIL_LARGE_DESKTOP,
    }
}
