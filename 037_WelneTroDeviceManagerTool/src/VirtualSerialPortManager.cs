namespace WelneTro.DeviceManagerTool
{
    using System;
    using System.Collections.Generic;
    using LanraBex.Message;
    using LanraBex.MessageID;

    /// <summary>
    /// 工具的虚拟串口管理：通过本机服务连接（LanraBex.Message.ServerCommunicationManager）使用
    /// LanraBex.Windows.Common.VirtualSerialPortManager读取/设置C2000端口与虚拟串口的绑定
    /// </summary>
    public class VirtualSerialPortManager
    {
        static VirtualSerialPortManager s_Single;

        public static VirtualSerialPortManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new VirtualSerialPortManager();
                }
                return s_Single;
            }
        }

        VirtualSerialPortManager()
        {

        }

        /// <summary>
        /// 获取服务器上所有的虚拟串口号
        /// </summary>
        public void GetAllVirtualSerialPort(Action<List<int>> action)
        {
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                new LanraBex.Windows.Common.VirtualSerialPortManager(communication).GetAllVirtualSerialPort(action);
            });
        }

        /// <summary>
        /// 获取服务器上所有的虚拟串口（串口号,串口名称如"COM3"）
        /// </summary>
        public void GetAllVirtualSerialPort(Action<List<KeyValuePair<int, string>>> action)
        {
            GetAllVirtualSerialPort(new Action<List<int>>(portList =>
            {
                if (action != null)
                {
                    List<KeyValuePair<int, string>> lanrabexList = new List<KeyValuePair<int, string>>();
                    foreach (var port in portList)
                    {
                        lanrabexList.Add(new KeyValuePair<int, string>(port, "COM" + port.ToString()));
                    }
                    action(lanrabexList);
                }
            }));
        }

        /// <summary>
        /// 获取C2000端口与虚拟串口的绑定关系
        /// </summary>
        /// <param name="action">是否获取成功、是否全部映射到同一个虚拟串口、映射到的虚拟串口号、MAC->(端口号->虚拟串口号)</param>
        public void GetC2000BindingVirtualSerialPort(Action<bool, bool, int, Dictionary<string, Dictionary<int, int>>> action)
        {
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                new LanraBex.Windows.Common.VirtualSerialPortManager(communication).GetC2000BindingVirtualSerialPort((isMappingSame, lanrabex, result) =>
                {
                    if (action != null)
                    {
                        //失败时绑定关系为null
                        action(result != null, isMappingSame, lanrabex, result);
                    }
                });
            });
        }

        /// <summary>
        /// 设置C2000端口与虚拟串口的绑定关系
        /// </summary>
        /// <param name="setList">虚拟串口号->(MAC,端口号)</param>
        /// <param name="action">是否设置成功</param>
        public void SetC2000BindingVirtualSerialPort(List<KeyValuePair<int, KeyValuePair<string, int>>> setList, Action<bool> action)
        {
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                new LanraBex.Windows.Common.VirtualSerialPortManager(communication).SetC2000BindingVirtualSerialPort(setList, (result, errorCode, statusId) =>
                {
                    if (action != null)
                    {
                        action(errorCode == ResponseResult.Success);
                    }
                });
            });
        }

        /// <summary>
        /// 设置作为服务器模式工作的C2000（IP,端口）
        /// </summary>
        public void SetC2000ServerConfig(List<KeyValuePair<string, int>> serverList)
        {
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                if (communication != null)
                {
                    LanraBexMessageBag bag = new LanraBexMessageBag(LanraBexMsgID.SetC2000AsServer);
                    foreach (var item in serverList)
                    {
                        bag.MessageData.Add(item);
                    }
                    communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                    {
                        TestHelper.OutputMsg(string.Format("设置服务器模式的设备，数量：{0}，结果：{1}", serverList.Count, rndMsg.Head.ErrorCode), true);
                    }, 100000);
                }
            });
        }
    }
}
