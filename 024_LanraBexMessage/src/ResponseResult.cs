namespace LanraBex.Message
{
    /// <summary>
    /// 服务器应答结果（消息头中的错误代码，Int32）
    /// </summary>
    public enum ResponseResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        Sucess = Success,
        Sucessful = Success,
        SUCCESS = Success,
        RESPONSERESULT_SUCCESS = Success,
        OK = Success,

        /// <summary>
        /// 失败
        /// </summary>
        FAILED = 1,

        /// <summary>
        /// 非法操作
        /// </summary>
        IllegalOperation = 2,

        /// <summary>
        /// 不允许
        /// </summary>
        NotAllow = 3,

        /// <summary>
        /// 没有改变
        /// </summary>
        NoChange = 4,

        /// <summary>
        /// 串口不可用
        /// </summary>
        COM_INUTILIZABLE = 5,

        /// <summary>
        /// 配置文件不存在
        /// </summary>
        CSDnoexist = 6,
    }
}
