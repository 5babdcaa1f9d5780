namespace WelneTro.Communication.Sockets
{
    /// <summary>
    /// 各個 Listener (IOCP, IOCP, SAEA), Socket Send/Recv 實作 async Begin//End///BeginEnd 的時機
    /// </summary>
    public enum SocketImpMode
    {
        /// <summary>
        /// 使用 Socket.BeginSend/Begin Recv , AsyncCallback + delegate BeginSend/End/BeginEnd, AsyncCallback + delegate BeginEnd
        /// </summary>
        APM = 1, // 使用 Socket.BeginSend/Begin Recv , AsyncCallback + delegate BeginSend/End/BeginEnd, AsyncCallback + delegate BeginEnd
        /// <summary>
        /// 使用 Socket.SendAsync / RecvAsync , SocketAsyncEventArgs 使用
        /// </summary>
        SAEA = 2,  // 使用 Socket.SendAsync / RecvAsync , SocketAsyncEventArgs 使用
        /// <summary>
        /// 同 APM (Socket.BeginAccept/BeginSend/BeginReceive), 调用者使用的别名
        /// </summary>
        BeginAccept = APM,
        /// <summary>
        /// 同 APM (Asynchronous Programming Model), 调用者使用的别名
        /// </summary>
        Asynchronous = APM,
        /// <summary>
        /// 同 SAEA (Socket.AcceptAsync/SendAsync/ReceiveAsync), 调用者使用的别名
        /// </summary>
        ListenAsync = SAEA,
    }
}
