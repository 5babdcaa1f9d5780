namespace Tool.Framework
{
    /// <summary>
    /// 收发记录器
    /// </summary>
    public interface IRecorder
    {
        /// <summary>
        /// 另起一行记录日志
        /// </summary>
        void AddLog(string info);

        /// <summary>
        /// 另起一条记录：标题行（title、info）后跟数据行。brush是显示记录器用的颜色画刷
        /// （System.Windows.Media.Brush）；声明为object，让不显示的记录器（FileRecorder）不依赖WPF
        /// </summary>
        void AddRecord(string title, string info, string data, object brush);

        /// <summary>
        /// 在当前记录后接着追加数据，separator为与前面数据的分隔（换行或空格）
        /// </summary>
        void AddRecord(string data, string separator);
    }
}
