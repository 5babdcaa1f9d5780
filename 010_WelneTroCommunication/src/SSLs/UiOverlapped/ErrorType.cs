namespace WelneTro.Communication.SSLs.UiOverlapped
{
    /// <summary>
    /// Error kinds passed to SendBagErrorCallback.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Zero and default value: no error.
        /// </summary>
        None,
        /// <summary>
        /// CommCallback 已經 timeout， 結果不回傳
        /// </summary>
        Timeout,
        /// <summary>
        /// CommCallback 執行時候，出現 exception
        /// </summary>
        Exception,
    }
}
