using System;
using System.Collections.Generic;
using LanraBex.Message;
using LanraBex.MessageID;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 虚拟串口管理类，通过服务器连接读取虚拟串口、读取和设置C2000端口与虚拟串口的绑定关系
    /// </summary>
    public class VirtualSerialPortManager
    {
        /// <summary>
        /// 服务器连接
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;

        public VirtualSerialPortManager(LanraBexServerTcpCommunication communication)
        {
            m_Communication = communication;
        }

        /// <summary>
        /// 获取服务器上所有的虚拟串口号
        /// </summary>
        /// <param name="action">串口号列表，失败时为空列表</param>
        public void GetAllVirtualSerialPort(Action<List<int>> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.GetSerialPortInfo);

                m_Communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    List<int> portList = new List<int>();
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                    {
                        //应答为(串口号,串口状态)列表
                        foreach (object obj in rndMsg.MessageData)
                        {
                            KeyValuePair<int, int> port = (KeyValuePair<int, int>)obj;
                            portList.Add(port.Key);
                        }
                    }
                    if (action != null)
                    {
                        action(portList);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// 获取C2000端口与虚拟串口的绑定关系
        /// </summary>
        /// <param name="action">是否全部映射到同一个虚拟串口、映射到的虚拟串口号、MAC->(端口索引->虚拟串口号)；失败时为false,0,null</param>
        public void GetC2000BindingVirtualSerialPort(Action<bool, int, Dictionary<string, Dictionary<int, int>>> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.GetSerialPortAndC2000PortBinding);

                m_Communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    bool isMappingSame = false;
                    int lanrabex = 0;
                    Dictionary<string, Dictionary<int, int>> result = null;
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success && rndMsg.MessageData.Count > 2)
                    {
                        isMappingSame = (int)rndMsg.MessageData[0] != 0;
                        lanrabex = (int)rndMsg.MessageData[1];
                        result = rndMsg.MessageData[2] as Dictionary<string, Dictionary<int, int>>;
                    }
                    if (action != null)
                    {
                        action(isMappingSame, lanrabex, result);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// 设置C2000端口与虚拟串口的绑定关系
        /// </summary>
        /// <param name="setList">虚拟串口号->(MAC,端口索引)</param>
        /// <param name="action">服务器返回的绑定列表、错误代码、状态编号(0x8000位表示需重启设备生效)</param>
        public void SetC2000BindingVirtualSerialPort(List<KeyValuePair<int, KeyValuePair<string, int>>> setList, Action<List<KeyValuePair<int, KeyValuePair<string, int>>>, ResponseResult, int> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.BindingSerialPortAndC2000Port);
                foreach (KeyValuePair<int, KeyValuePair<string, int>> item in setList)
                {
                    msgbag.MessageData.Add(item);
                }

                m_Communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    List<KeyValuePair<int, KeyValuePair<string, int>>> result = new List<KeyValuePair<int, KeyValuePair<string, int>>>();
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                    {
                        foreach (object obj in rndMsg.MessageData)
                        {
                            result.Add((KeyValuePair<int, KeyValuePair<string, int>>)obj);
                        }
                    }
                    if (action != null)
                    {
                        action(result, rndMsg.Head.ErrorCode, rndMsg.Head.StatusID);
                    }
                }, 100000);
            }
        }
    }
}
