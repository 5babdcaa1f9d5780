namespace WelneTro.Communication.SSLs.UiOverlapped
{
    /// <summary>
    /// MainServerComm / ClientComm 傳送 Bag 的 Encryption 的角色
    /// </summary>
    public enum SocketMode
    {
        /// <summary>
        /// MainServerComm / ClientComm / 傳送 Bag 時 需要做 Encryption
        /// </summary>
        ClientEncryption,
        /// <summary>
        /// MainServerComm / ClientComm / 接收 Bag 時 需要做 Decryption
        /// </summary>
        ServerEncryption,
        /// <summary>
        /// MainServerComm / ClientComm / 不需要做 Encryption + Decryption
        /// </summary>
        NotEncryption,
        /// <summary>
        /// MainServerComm / ClientComm / 沒有設定， Socket 會設定錯誤
        /// </summary>
        NotSet
    }
}
