namespace WelneTro.BaseService
{
    /// <summary>
    /// 托盘菜单命令
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        void Execute();

        /// <summary>
        /// 菜单项的图标(可以为空)
        /// </summary>
        System.Drawing.Icon Icon { get; }
    }
}
