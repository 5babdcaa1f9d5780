namespace LanraBex.Windows
{
    /// <summary>
    /// 框架主窗口的持有者，主窗口在构造时设置自己，其它模块通过它添加、删除、获取Tab窗口
    /// </summary>
    public static class FrameworkWindowHolder
    {
        /// <summary>
        /// 当前的框架主窗口
        /// </summary>
        public static IFrameworkManager FrameworkWindow
        {
            get;
            set;
        }
    }
}
