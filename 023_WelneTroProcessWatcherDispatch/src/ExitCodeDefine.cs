namespace WelneTro.ProcessWatcher.Dispatch
{
    /// <summary>
    /// 业务进程的退出码定义
    /// </summary>
    public enum ExitCodeDefine
    {
        /// <summary>
        /// 进程监视器己不存在时业务自动退出的退出码(不等于业务正常退出时的退出码)
        /// </summary>
        ExitWhenPWatcherNotExistIntime = -2,
    }
}
