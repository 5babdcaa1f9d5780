namespace LanraBex.Windows
{
    /// <summary>
    /// 主框架窗口的持有者：框架窗口（LanraBex.Framework.FrameworkWindow）创建时登记自己，
    /// 其它部件通过它添加、删除和查找标签页
    /// </summary>
    public static class FrameworkWindowHolder
    {
        /// <summary>
        /// 当前的主框架窗口，未创建时为 null
        /// </summary>
        public static IFrameworkManager FrameworkWindow { get; set; }
    }
}
