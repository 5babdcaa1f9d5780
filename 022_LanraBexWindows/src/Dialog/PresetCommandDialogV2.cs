using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.DeviceAPI;
using FieldType = LanraBex.Entity.FieldType;
using DeviceDataParse = LanraBex.Entity.DeviceDataParse;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 预置命令设置(V2格式：每条命令带HEX/ASCII类型)，每个串口一页；
    /// 打开时从设备读取各串口的预置命令，完成时逐个串口写回并应用设置
    /// </summary>
    public class PresetCommandDialogV2 : BaseSettingWindow
    {
        private BaseDeviceObject m_Device;
        private int m_ComCount = 1;

        private Dictionary<int, ComPresetCommandInfoV2> m_ComPresetCommandInfoList = new Dictionary<int, ComPresetCommandInfoV2>();

        public PresetCommandDialogV2(BaseDeviceObject device)
        {
            m_Device = device;
            this.Loaded += new RoutedEventHandler(PresetCommandDialog_Loaded);
            Init();
        }

        private void Init()
        {
            this.Height = 650;
            this.m_ComCount = 1;
            DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)m_Device.ModelId);
            if (modelConfig != null && modelConfig.ComCount > 0)
            {
                this.m_ComCount = modelConfig.ComCount;
            }

            for (int i = 0; i < this.m_ComCount; i++)
            {
                PresetCommandPageV2 page = new PresetCommandPageV2((int)m_Device.ModelId);
                page.WizardContentTitle = string.Format("串口{0}", i + 1);
                this.AddContentControl(page);
                this.m_ComPresetCommandInfoList[i] = new ComPresetCommandInfoV2
                {
                    Com = i
                };
            }
        }

        private void PresetCommandDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(PresetCommandDialog_Loaded);
            System.Threading.ThreadPool.QueueUserWorkItem(obj =>
            {
                bool isSuccess = true;
                lock (C2000API.s_C2000APILock)
                {
                    C2000API.SetC2000LittleEndian(m_Device.MAC, 0);
                }
                for (int i = 0; i < this.m_ComCount; i++)
                {
                    byte[] param = BitConverter.GetBytes((Int32)i);
                    Array.Reverse(param);
                    byte[] results = new byte[1456];
                    // 读到的串口号不对时重读，最多3次
                    for (int count = 0; count < 3; count++)
                    {
                        int resultsLen = results.Length;
                        bool bRet;
                        lock (C2000API.s_C2000APILock)
                        {
                            bRet = C2000API.SendDataToC2000(m_Device.MAC, 0xFF41, param, param.Length, results, ref resultsLen, 2000);
                        }
                        if (bRet)
                        {
                            ComPresetCommandInfoV2 item = new ComPresetCommandInfoV2();
                            item.FromBytes(results);
                            if (item.Com == i)
                            {
                                m_ComPresetCommandInfoList[i] = item;
                                System.Threading.Thread.Sleep(100);
                                break;
                            }
                            if (count == 2)
                            {
                                isSuccess = false;
                            }
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                        {
                            isSuccess = false;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.GetContentControlList()[0].EnterPage(this.m_ComPresetCommandInfoList[0]);
                    if (!isSuccess)
                    {
                        MessageBox.Show("获取预置命令失败!");
                    }
                }));
            });
        }

        public override object GetWizardParameters(int index)
        {
            ComPresetCommandInfoV2 item = null;
            if (!m_ComPresetCommandInfoList.TryGetValue(index, out item))
            {
                item = new ComPresetCommandInfoV2();
            }
            return item;
        }

        public override bool Finished()
        {
            lock (C2000API.s_C2000APILock)
            {
                C2000API.SetC2000LittleEndian(m_Device.MAC, 0);
                for (int i = 0; i < this.m_ComCount; i++)
                {
                    ComPresetCommandInfoV2 obj = null;
                    if (m_ComPresetCommandInfoList.TryGetValue(i, out obj))
                    {
                        byte[] param = obj.ToBytes();
                        byte[] results = new byte[4];
                        int resultsLen = results.Length;
                        bool bRet = C2000API.SendDataToC2000(m_Device.MAC, 0xFF03, param, param.Length, results, ref resultsLen, 2000);
                        if (bRet)
                        {
                            int offset = 0;
                            if (DeviceDataParse.ReadInt32(results, ref offset) != 1)
                            {
                                bRet = false;
                            }
                        }
                        if (!bRet)
                        {
                            UiMessageBox.ShowDialog(string.Format("串口{0}配置失败!", i + 1), null);
                            return false;
                        }
                    }
                }
                System.Threading.Thread.Sleep(1000);
                C2000API.ApplySetting(m_Device.MAC, 1000);
            }
            return true;
        }
    }

    /// <summary>
    /// 一个串口的V2预置命令：串口号、命令数、0、发送间隔，后接30个命令位，
    /// 每位为类型2字节(0-HEX,1-ASCII)、长度4字节、命令40字节：16 + 30 × 46 = 1396字节
    /// </summary>
    public class ComPresetCommandInfoV2 : INotifyPropertyChanged
    {
        private int m_Com;
        /// <summary>
        /// 串口号
        /// </summary>
        public int Com
        {
            get { return m_Com; }
            set
            {
                m_Com = value;
                OnPropertyChanged("Com");
            }
        }

        private uint m_TimeOut = 2000;
        /// <summary>
        /// 发送间隔时间
        /// </summary>
        public uint TimeOut
        {
            get { return m_TimeOut; }
            set { m_TimeOut = value; }
        }

        private List<PresetCommandInfoV2> m_CommandList = new List<PresetCommandInfoV2>();
        /// <summary>
        /// 预置命令列表
        /// </summary>
        public List<PresetCommandInfoV2> CommandList
        {
            get { return m_CommandList; }
            set
            {
                m_CommandList = value;
                OnPropertyChanged("CommandList");
            }
        }

        /// <summary>
        /// 从设备返回的数据读取
        /// </summary>
        public void FromBytes(byte[] data)
        {
            int index = 0;
            Com = DeviceDataParse.ReadInt32(data, ref index);
            int count = DeviceDataParse.ReadInt32(data, ref index);
            DeviceDataParse.ReadInt32(data, ref index);
            TimeOut = DeviceDataParse.ReadUInt32(data, ref index);
            for (int i = 0; i < count; i++)
            {
                int type = DeviceDataParse.ReadInt16(data, ref index);
                int commandLen = DeviceDataParse.ReadInt32(data, ref index);
                byte[] bs = DeviceDataParse.ReadBytes(data, ref index, 40);

                PresetCommandInfoV2 preCmd = new PresetCommandInfoV2();
                preCmd.CommandType = type;
                if (commandLen > 0)
                {
                    if (commandLen > bs.Length)
                    {
                        commandLen = bs.Length;
                    }
                    preCmd.Command = BytesToStringCommand(bs, commandLen, type);
                }
                CommandList.Add(preCmd);
            }
        }

        /// <summary>
        /// 转换为写入设备的数据，总是写30个命令位
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream outBuffer = new MemoryStream();
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, DeviceDataParse.ObjectToBytes(Com, FieldType.Int));
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, DeviceDataParse.ObjectToBytes(m_CommandList.Count, FieldType.Int));
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, DeviceDataParse.ObjectToBytes(0, FieldType.Int));
            LanraBex.Message.ParseUtility.WriteObject(outBuffer, DeviceDataParse.ObjectToBytes(m_TimeOut, FieldType.UInt));
            for (int i = 0; i < 30; i++)
            {
                byte[] bs = null;
                if (CommandList.Count > i)
                {
                    bs = StringCommandToBytes(CommandList[i].Command, CommandList[i].CommandType);
                }
                if (bs != null)
                {
                    int len = bs.Length;
                    if (len > 40)
                    {
                        len = 40;
                    }
                    byte[] cmdBuf = new byte[40];
                    Array.Copy(bs, cmdBuf, len);
                    LanraBex.Message.ParseUtility.WriteObject(outBuffer, DeviceDataParse.ObjectToBytes((short)CommandList[i].CommandType, FieldType.Short));
                    LanraBex.Message.ParseUtility.WriteObject(outBuffer, DeviceDataParse.ObjectToBytes(len, FieldType.Int));
                    LanraBex.Message.ParseUtility.WriteObject(outBuffer, cmdBuf);
                }
                else
                {
                    LanraBex.Message.ParseUtility.WriteObject(outBuffer, new byte[46]);
                }
            }
            return outBuffer.ToArray();
        }

        /// <summary>
        /// HEX命令按空格分隔的十六进制解析，ASCII命令按GBK编码；无法解析时返回null
        /// </summary>
        public static byte[] StringCommandToBytes(string cmd, int commandType)
        {
            try
            {
                List<byte> bs = new List<byte>();
                if (commandType == 0)
                {
                    string hex = cmd.Replace(" ", "");
                    for (int i = 0; i < hex.Length; i += 2)
                    {
                        bs.Add(Convert.ToByte(hex[i].ToString() + hex[i + 1].ToString(), 16));
                    }
                }
                else
                {
                    bs.AddRange(Encoding.GetEncoding("GBK").GetBytes(cmd));
                }
                return bs.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// StringCommandToBytes的逆转换(前len字节)
        /// </summary>
        public static string BytesToStringCommand(byte[] data, int len, int commandType)
        {
            try
            {
                if (data != null && len > 0)
                {
                    if (commandType == 0)
                    {
                        return BitConverter.ToString(data, 0, len).Replace("-", " ");
                    }
                    return Encoding.GetEncoding("GBK").GetString(data, 0, len);
                }
            }
            catch
            {
            }
            return "";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
