using System;
using System.Collections.Generic;
using LanraBex.Message;
using LanraBex.MessageID;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 服务器虚拟串口管理类（虚拟串口列表、C2000串口与虚拟串口的绑定关系）
    /// </summary>
    public class VirtualSerialPortManager
    {
        private LanraBexServerTcpCommunication m_Communication;

        public VirtualSerialPortManager(LanraBexServerTcpCommunication communication)
        {
            m_Communication = communication;
        }

        /// <summary>
        /// 获取服务器上所有虚拟串口号；应答中每项为(串口号,状态)，失败时返回空列表
        /// </summary>
        public void GetAllVirtualSerialPort(Action<List<int>> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.GetSerialPortInfo);
                m_Communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    List<int> portList = new List<int>();
                    if (rndMsg.Head.ErrorCode == ResponseResult.OK)
                    {
                        foreach (object item in rndMsg.MessageData)
                        {
                            if (item is KeyValuePair<int, int>)
                            {
                                int com = ((KeyValuePair<int, int>)item).Key;
                                if (!portList.Contains(com))
                                {
                                    portList.Add(com);
                                }
                            }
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
        /// 获取C2000串口与虚拟串口的绑定关系。应答：是否全部映射到同一虚拟串口(int)、该虚拟串口号(int)，
        /// 其后每项为(虚拟串口号,(MAC,串口序号))；返回的字典为MAC -> (串口序号 -> 虚拟串口号)
        /// </summary>
        public void GetC2000BindingVirtualSerialPort(Action<bool, int, Dictionary<string, Dictionary<int, int>>> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.GetSerialPortAndC2000PortBinding);
                m_Communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    bool isMappingSameLanraBex = false;
                    int lanrabex = 0;
                    Dictionary<string, Dictionary<int, int>> result = new Dictionary<string, Dictionary<int, int>>(StringComparer.OrdinalIgnoreCase);
                    if (rndMsg.Head.ErrorCode == ResponseResult.OK && rndMsg.MessageData.Count >= 2)
                    {
                        isMappingSameLanraBex = Convert.ToInt32(rndMsg.MessageData[0]) != 0;
                        lanrabex = Convert.ToInt32(rndMsg.MessageData[1]);
                        for (int i = 2; i < rndMsg.MessageData.Count; i++)
                        {
                            if (rndMsg.MessageData[i] is KeyValuePair<int, KeyValuePair<string, int>>)
                            {
                                KeyValuePair<int, KeyValuePair<string, int>> binding = (KeyValuePair<int, KeyValuePair<string, int>>)rndMsg.MessageData[i];
                                Dictionary<int, int> comIndex2LanraBex;
                                if (!result.TryGetValue(binding.Value.Key, out comIndex2LanraBex))
                                {
                                    comIndex2LanraBex = new Dictionary<int, int>();
                                    result.Add(binding.Value.Key, comIndex2LanraBex);
                                }
                                comIndex2LanraBex[binding.Value.Value] = binding.Key;
                            }
                        }
                    }
                    if (action != null)
                    {
                        action(isMappingSameLanraBex, lanrabex, result);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// 设置C2000串口与虚拟串口的绑定关系，每项为(虚拟串口号,(MAC,串口序号))；
        /// 回调：是否成功、错误码、状态号（应答首项，0x8000位表示需重启设备生效）
        /// </summary>
        public void SetC2000BindingVirtualSerialPort(List<KeyValuePair<int, KeyValuePair<string, int>>> setList, Action<bool, ResponseResult, int> action)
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
                    int statusId = 0;
                    if (rndMsg.MessageData.Count > 0 && rndMsg.MessageData[0] is int)
                    {
                        statusId = (int)rndMsg.MessageData[0];
                    }
                    if (action != null)
                    {
                        action(rndMsg.Head.ErrorCode == ResponseResult.OK, rndMsg.Head.ErrorCode, statusId);
                    }
                }, 100000);
            }
        }
    }
}
