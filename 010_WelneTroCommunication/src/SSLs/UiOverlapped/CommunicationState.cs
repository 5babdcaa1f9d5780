namespace WelneTro.Communication.SSLs.UiOverlapped
{
    /// <summary>
    /// 用 UiGui Server/Client 使用
    /// 紀錄的是，Server - Client 之間的 socket 連線狀態 
    /// </summary>
    public enum CommunicationState
    { 
        /// <summary>
        /// 已經斷線
        /// </summary>
        Disconnect,
        /// <summary>
        /// 連線中
        /// </summary>
        Connecting,
        /// <summary>
        /// 初始引導中
        /// </summary>
        UnLogin,
        /// <summary>
        /// 完成初始引導基本程序
        /// </summary>
        UnInitDataLoad,
        
        /// <summary>
        /// Last state after UnInitDataLoad. The members keep their default values 0 to 4, so their
        /// order matters if states are compared as numbers.
        /// </summary>
        InitDataLoaded
    }
}
