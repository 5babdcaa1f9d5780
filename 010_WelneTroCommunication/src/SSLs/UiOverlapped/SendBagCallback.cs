/*
 * Two delegate shapes for reporting the outcome of sending a message bag through an
 * OverlappedCommunicator. Both receive the communicator, the original request and the result, and
 * share the same generic constraints.
 */
using System;

namespace WelneTro.Communication.SSLs.UiOverlapped
{
    /// <summary>
    /// SendMssageBag 完成後的 callback method
    /// </summary>
    /// <param name="communicator">verify client ID 使用, 當工作結束 Upload/disconnect client 的工作 物件</param>
    /// <param name="msgRnd">原始 request </param>
    /// <param name="msgRst"> 處理的結果</param>
    public delegate void SendBagCallback<TMessageHead, TMessageBag>(OverlappedCommunicator<TMessageHead, TMessageBag> communicator,
                                                                    TMessageBag msgRnd, TMessageBag msgRst)
                                                                    where TMessageHead : MessageBagHead
                                                                    where TMessageBag : MessageBag<TMessageHead>;

    /// <summary>
    /// Takes the same parameters as SendBagCallback plus an ErrorType and an Exception. Per
    /// ErrorType, Timeout means the result is not returned and Exception means the callback threw,
    /// while None is also a legal value.
    /// </summary>
    public delegate void SendBagErrorCallback<TMessageHead, TMessageBag>(OverlappedCommunicator<TMessageHead, TMessageBag> communicator,
                                                                    TMessageBag msgRnd, TMessageBag msgRst, ErrorType errorType, Exception ex)
                                                                    where TMessageHead : MessageBagHead
                                                                    where TMessageBag : MessageBag<TMessageHead>;
}
