using SyvoRo.Uninstall;

namespace SyvoRo.SetupV2
{
    /// <summary>
    /// 安装向导第三页: 安装进度. 与卸载程序的进度控件相同
    /// (SetProgressNumber 设置范围, SetProgressValue 步进并显示当前文件)
    /// </summary>
    public class SetupProgressControl : UninstallProgressControl
    {
    }
}
