namespace WelneTro.Communication
{
    /// <summary>
    /// SendMssageBag 完成後的 callback method
    /// </summary>
    /// <param name="communicator">verify client ID 使用, 當工作結束 Upload/disconnect client 的工作 物件</param>
    /// <param name="msgResponse"> 處理的結果</param>
    /// <param name="msgRequest">原始 request </param>
    /// <param name="isTimeout">開始處理 到 處理完成 已經超過 timeout </param>
    /// <param name="userData">使用者的額外 delegate data, 可做為，當 SendMessageBag 回傳時 對的應 request 的 關連</param>
    public delegate void MessageBagResponseCallback<TMessageBagHead, TMessageBag>(Communicator<TMessageBagHead, TMessageBag> communicator, 
                                                                 TMessageBag msgResponse, TMessageBag msgRequest, 
                                                                 bool isTimeout, 
                                                                 object userData)
                                                                    where TMessageBagHead : MessageBagHead
                                                                    where TMessageBag : MessageBag<TMessageBagHead>;
}
