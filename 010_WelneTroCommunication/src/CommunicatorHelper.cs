namespace WelneTro.Communication
{
    /// <summary>
    /// 通讯控制器帮助类
    /// </summary>
    public static class CommunicatorHelper
    {
        /// <summary>
        /// 在主线程(界面线程)上执行通讯回调的委托, 可由应用程序设置(如WPF的Dispatcher.BeginInvoke); 未设置时在当前线程上直接执行
        /// </summary>
        public static AsyncProcessCommCallBack AsyncProcessCommMethod { get; set; } = (method, args) => method.DynamicInvoke(args);
    }
}
