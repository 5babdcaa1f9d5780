namespace LanraBex.Message
{
    /// <summary>
    /// 发送消息包后收到应答（按事务号匹配）时的回调
    /// </summary>
    /// <param name="communication">收到应答的通信器</param>
    /// <param name="rndMsg">收到的应答消息包</param>
    /// <param name="sndMsg">发出的请求消息包</param>
    public delegate void SendBagCallback(LanraBexServerTcpCommunication communication, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg);
}
