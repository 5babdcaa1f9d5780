using System;
using System.Collections.Generic;

namespace WelneTro.Communication
{
    //通讯控制器(超时回调部分)
    public abstract partial class Communicator<TMessageBagHead, TMessageBag>
    {
        #region 超时回调

        /// <summary>
        /// 引发等待应答的消息包的超时回调
        /// </summary>
        /// <param name="isAllTimeout">true: 所有等待应答的消息包都按超时回调(关闭连接时); false: 只回调己超时的消息包</param>
        protected void TriggerCallbackTimeout(bool isAllTimeout)
        {
            List<MessageBagInteractiveData<TMessageBagHead, TMessageBag>> timeoutList = new List<MessageBagInteractiveData<TMessageBagHead, TMessageBag>>();
            DateTime now = DateTime.Now;

            // 在锁内取出超时的交互数据, 在锁外回调, 回调里可以再发送消息包
            lock (this.m_msgBagCallbackLock)
            {
                List<int> timeoutOrderIDs = new List<int>();
                foreach (KeyValuePair<int, MessageBagInteractiveData<TMessageBagHead, TMessageBag>> item in this.m_messageBagInteractiveDataDic)
                {
                    MessageBagInteractiveData<TMessageBagHead, TMessageBag> interactiveData = item.Value;
                    if (isAllTimeout
                        || (interactiveData.ApplyTimeOut && (now - interactiveData.RequestTime).TotalMilliseconds >= interactiveData.TimeOutInterval))
                    {
                        timeoutOrderIDs.Add(item.Key);
                        timeoutList.Add(interactiveData);
                    }
                }

                foreach (int orderID in timeoutOrderIDs)
                {
                    this.m_messageBagInteractiveDataDic.Remove(orderID);
                }
            }

            foreach (MessageBagInteractiveData<TMessageBagHead, TMessageBag> interactiveData in timeoutList)
            {
                if (interactiveData.ResponseCallback != null)
                {
                    try
                    {
                        this.FireResponseCallBack(interactiveData.ResponseCallback, interactiveData.MessageBagRequester, null, interactiveData.RequestMessageBag, true, interactiveData.UserData);
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(string.Format("引发超时回调出错, 原因: {0}", ex.Message), true);
                    }
                }
            }
        }

        #endregion 超时回调
    }
}
