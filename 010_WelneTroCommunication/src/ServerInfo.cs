namespace WelneTro.Communication
{
    /// <summary>
    /// 服务器信息: 客户端连接的服务器地址和端口, 或服务端监听的地址和端口
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// 服务器地址(IP地址或主机名)
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// 服务器端口
        /// </summary>
        public int ServerPort { get; set; }
    }
}
