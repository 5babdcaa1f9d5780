namespace LanraBex.DataTest
{
    /// <summary>
    /// 连接类型：Socket为TCP连接，UDP为UDP连接，DLLAPI为通过SocketAPI控件建立的设备连接
    /// </summary>
    public enum ConnectedType
    {
        Socket,
        UDP,
        DLLAPI
    }
}
