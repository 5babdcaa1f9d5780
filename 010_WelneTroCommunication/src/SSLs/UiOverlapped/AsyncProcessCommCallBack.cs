using System;

namespace WelneTro.Communication.SSLs.UiOverlapped
{
    /// <summary>
    /// UiOverlapped的使用者 使用非同步使用 OverlappeComm 需要 呼言{內部 Comm ProcessMessageBag}
    /// </summary>
    public delegate void AsyncProcessCommCallBack(Delegate method, params object[] args);
}
