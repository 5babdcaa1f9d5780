/*
 * Sends data-forwarding requests to a server over its TCP communication object and reports each
 * reply through a callback. One method starts or stops forwarding and returns the reply's error
 * code; the other reads the current forwarding status. Both send a single message bag with a
 * 100000 timeout argument and do nothing when the communication is null.
 */
using System;
using LanraBex.Message;
using LanraBex.MessageID;
using LanraBex.Helper;
using LanraBex.Windows.Dialog;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 数据转发管理类
    /// </summary>
    public class DataForwardManager
    {
        /// <summary>
        /// Nested builds the instance once, on first access. The private constructor means no other
        /// instances can be made.
        /// </summary>
        public static DataForwardManager Singleton
        {
            get
            {
                return Nested.Singleton;
            }
        }

        private DataForwardManager()
        { }
        /// <summary>
        /// 服务器转发数据开始或停止转发
        /// </summary>
        /// <param name="communication">通信对象</param>
        /// <param name="status">0-开始，1-停止</param>
        /// <param name="action"></param>
        public void StartOrStopDataForward(LanraBexServerTcpCommunication communication, int status, Action<ResponseResult> action)
        {
            if (communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.StartOrStopSerialPortDataForward);
                msgbag.MessageData.Add(status);

                // The action receives the raw ErrorCode, so callers decide what a non-OK result
                // means.
                communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    if (action != null)
                    {
                        action(rndMsg.Head.ErrorCode);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// 获取数据转发的状态
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="action"></param>
        public void GetDataForwardStatus(LanraBexServerTcpCommunication communication, Action<int> action)
        {
            // ServerInfo must also be set. Otherwise no request is sent and the action is never
            // called.
            if (communication != null && communication.ServerInfo != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.GetDataForwardStatus);

                communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndBag, LanraBexMessageBag sndBag)
                {
                    // A non-OK reply reports 0, the same as a real status of 0 from the server, so
                    // callers cannot tell the two apart from this value alone.
                    int status = 0;
                    if(rndBag.Head.ErrorCode == ResponseResult.OK)
                    {
                        // The first message item is cast straight to int.
                        status = (int)rndBag.MessageData[0];
                    }
                    if (action != null)
                    {
                        action(status);
                    }
                }, 100000);
            }
        }

        private class Nested
        {
            public static readonly DataForwardManager Singleton;

            static Nested()
            {
                Singleton = new DataForwardManager();
            }
        }
    }
}
