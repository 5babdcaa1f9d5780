/*
 * Reads and writes the preset commands for each serial port of one device, where every command
 * carries a type that picks hex or GBK text encoding. Init sets the port count from the model
 * config and seeds an empty record for each port. On first load a pool thread calls
 * SetC2000LittleEndian, queries each port up to three times, parses the replies with
 * ComPresetCommandInfoV2.FromBytes and stores them in the shared dictionary; the UI thread then
 * fills the first page. Finished serializes each record with ToBytes into a header plus 30 fixed
 * 46-byte slots, sends each port in turn, and applies the settings once all are accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using LanraBex.DeviceAPI;
using System.Windows.Threading;
using System.Threading;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool.Dialog
{
    public class PresetCommandDialogV2 : BaseSettingDialog
    {
        /// <summary>
        /// The device's MAC address addresses every call, and its model id sets the port count and
        /// is passed to each page.
        /// </summary>
        private NetDevice m_Device;
        /// <summary>
        /// Number of ports and pages. It stays 1 unless the model config gives a positive count.
        /// </summary>
        private int m_ComCount = 1;
        /// <summary>
        /// Maps a 0-based port index to its record. The UI and worker threads share these objects:
        /// Init seeds them, the load thread replaces them and Finished sends them.
        /// </summary>
        private Dictionary<int, ComPresetCommandInfoV2> m_ComPresetCommandInfoList = new Dictionary<int, ComPresetCommandInfoV2>();

        /// <summary>
        /// Loaded is subscribed before Init, so the device read starts only once the dialog is
        /// shown.
        /// </summary>
        public PresetCommandDialogV2(NetDevice device)
        {
            m_Device = device;
            this.Loaded += PresetCommandDialog_Loaded;
            Init();
        }

        private LoadingControl m_LoadingControl = new LoadingControl();

        /// <summary>
        /// Creates one PresetCommandPageV2 per port, titled from 1 so index 0 shows as 串口1, plus a
        /// default record whose Com equals its index, so each index exists even when the read
        /// fails.
        /// </summary>
        private void Init() 
        {
            this.Height = 650;
            m_ComCount = 1;
            DeviceModelConfigInfo modelConfig = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(m_Device.ModelId);
            if (modelConfig != null 
                && modelConfig.ComCount > 0) 
            {
                m_ComCount = modelConfig.ComCount;
            }
            for (int i = 0; i < m_ComCount;i++ )
            {
                PresetCommandPageV2 page = new PresetCommandPageV2(m_Device.ModelId);
                page.WizardContentTitle = string.Format("串口{0}", i + 1);
                AddContentControl(page);
                m_ComPresetCommandInfoList[i] = new ComPresetCommandInfoV2() 
                {
                    Com=i
                };
            }

            m_LoadingControl.Visibility = Visibility.Collapsed;
            AddTopContentControl(m_LoadingControl);
        }

        private void PresetCommandDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes first, so the read runs only on the first Loaded event.
            this.Loaded -= PresetCommandDialog_Loaded;
            ShowLoadingControl("正在获取配置...");
            ThreadPool.QueueUserWorkItem((obj) => 
            {
                // The same call with 0 is made before the load requests and before the sends in
                // Finished, so both paths start from the same setting.
                C2000API.SetC2000LittleEndian(m_Device.MACAddress, 0);
                bool isSuccess = true;
                for (int i = 0; i < m_ComCount; i++)
                {
                    // The port index goes out with its most significant byte first on a
                    // little-endian host, because the BitConverter bytes are reversed: port 2
                    // becomes 00 00 00 02.
                    byte[]bs = BitConverter.GetBytes(i);
                    Array.Reverse(bs);
                    byte[] recebs = new byte[1456];
                    // len starts at the buffer size and is passed by ref to each attempt.
                    int len = recebs.Length;
                    // Each port gets up to three attempts. A matching reply is stored and ends the
                    // attempts. For a port after the first, a mismatch waits 200 ms and retries,
                    // and a third mismatch resets the entry and marks the load failed.
                    for (int count = 0; count < 3; count++) 
                    {
                        bool bRet = C2000API.SendDataToC2000(m_Device.MACAddress, (int)CommandType.GetPresetCommmand, bs, bs.Length, recebs, ref len, 2000);
                        if (bRet)
                        {
                            ComPresetCommandInfoV2 presetCommand = new ComPresetCommandInfoV2();
                            presetCommand.FromBytes(recebs);
                            // The reply echoes its port number, which must equal i for the record
                            // to be kept.
                            if (presetCommand.Com == i)
                            {
                                m_ComPresetCommandInfoList[i] = presetCommand;
                                System.Threading.Thread.Sleep(100);
                                break;
                            }
                            else
                            {
                                // For the first port a mismatched reply ends the retries straight
                                // away, leaving the empty entry set in Init and marking the load
                                // failed.
                                if (i == 0)
                                {
                                    isSuccess = false;
                                    break;
                                }
                                else if (count == 2)
                                {
                                    isSuccess = false;
                                    m_ComPresetCommandInfoList[i] = new ComPresetCommandInfoV2()
                                    {
                                        Com=i
                                    };
                                }
                                else 
                                {
                                    System.Threading.Thread.Sleep(200);
                                }
                            }
                        }
                        else
                        {
                            // isSuccess is never set back to true, so a failed send is reported
                            // even when a later attempt for the same port succeeds.
                            isSuccess = false;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                // The results are handed to the UI thread, because page updates and message boxes
                // must run there.
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    HideLoadingControl();
                    // Only the first page is filled here, with the entry for port index 0.
                    this.GetContentControlList()[0].EnterPage(m_ComPresetCommandInfoList[0]);
                    if (!isSuccess)
                    {
                        MessageBox.Show("获取预置命令失败!");
                    }
                }));
            });
        }

        private void ShowLoadingControl(string msg)
        {
            // Sets the message before the overlay is shown and started.
            m_LoadingControl.Text = msg;
            m_LoadingControl.Visibility = Visibility.Visible;
            m_LoadingControl.Start();
        }

        private void HideLoadingControl()
        {
            m_LoadingControl.Visibility = Visibility.Collapsed;
            m_LoadingControl.Stop();
        }

        /// <summary>
        /// Returns the dictionary's own object rather than a copy, so whatever is written into it
        /// is what Finished sends. A missing index, such as 3 on a two-port device, gets an
        /// unstored fresh record with Com 0.
        /// </summary>
        public override object GetWizardParameters(int index)
        {
            ComPresetCommandInfoV2 presetCommand = null;
            if (!m_ComPresetCommandInfoList.TryGetValue(index, out presetCommand))
            {
                presetCommand = new ComPresetCommandInfoV2();
            }
            return presetCommand;
        }

        public override void Finished(Action<bool> action)
        {
            // Saves on a pool thread and reports through action on the UI thread; action may be
            // null.
            ShowLoadingControl("正在保存配置...");
            ThreadPool.QueueUserWorkItem((obj) => 
            {
                C2000API.SetC2000LittleEndian(m_Device.MACAddress, 0);
                for (int i = 0; i < m_ComCount; i++)
                {
                    ComPresetCommandInfoV2 presetCommand = null;
                    if (m_ComPresetCommandInfoList.TryGetValue(i, out presetCommand))
                    {
                        byte[] setbs = presetCommand.ToBytes();
                        // The reply is a 4-byte status, and only the value 1 counts as accepted.
                        byte[] recebs = new byte[4];
                        int len = recebs.Length;
                        bool bRet = C2000API.SendDataToC2000(m_Device.MACAddress, (int)CommandType.SetPresetCommmand, setbs, setbs.Length, recebs, ref len, 2000);
                        if (bRet)
                        {
                            int index = 0;
                            int result = DeviceDataParse.ReadInt32(recebs, ref index);
                            if (result != 1)
                            {
                                bRet = false;
                            }
                        }
                        // The first failing port ends the save: later ports are skipped,
                        // ApplySetting is not called, and the message numbers the port from 1.
                        if (!bRet)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                HideLoadingControl();
                                UiMessageBox.ShowDialog(string.Format("串口{0}配置失败!", i+1), null);
                                if (action != null)
                                {
                                    action(false);
                                }
                            }));
                            return;
                        }
                    }
                }
                // Once every port is accepted, waits one second and then asks the device to apply
                // the settings with a 1000 ms timeout before reporting success.
                System.Threading.Thread.Sleep(1000);
                C2000API.ApplySetting(m_Device.MACAddress, 1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HideLoadingControl();
                    if (action != null)
                    {
                        action(true);
                    }
                }));
            });
        }
    }

    /// <summary>
    /// One port's record in the typed format: the port index, a send interval and up to 30
    /// commands, each with its own encoding type.
    /// </summary>
    public class ComPresetCommandInfoV2 : BasePropertyChangedNotifier
    {
        private int m_Com;//串口号
        /// <summary>
        /// 串口号
        /// </summary>
        public int Com
        {
            get { return m_Com; }
            set 
            {
                m_Com = value;
                this.OnPropertyChanged("Com");
            }
        }

        private uint m_TimeOut = 2000;
        /// <summary>
        /// 发送间隔时间
        /// </summary>
        public uint TimeOut//发送间隔时间
        {
            get { return m_TimeOut; }
            // Unlike Com and CommandList, setting TimeOut raises no change notification.
            set { m_TimeOut = value; }
        }

        /// <summary>
        /// FromBytes appends to this list, so parsing expects a fresh object.
        /// </summary>
        private List<PresetCommandInfoV2> m_CommandList = new List<PresetCommandInfoV2>();
        /// <summary>
        /// 预置命令列表
        /// </summary>
        public List<PresetCommandInfoV2> CommandList//预置命令列表
        {
            get { return m_CommandList; }
            set 
            {
                m_CommandList = value;
                this.OnPropertyChanged("CommandList");
            }
        }

        /// <summary>
        /// 从设备接收原始数据转换为结构体
        /// </summary>
        /// <param name="data"></param>
        public void FromBytes(byte[] data)
        {
            // Reads the header in the order ToBytes writes it: port, count, a field that ToBytes
            // writes as 0, then the interval. Each slot is a 16-bit type, a 32-bit length and 40
            // data bytes.
            int index = 0;
            Com = DeviceDataParse.ReadInt32(data, ref index);//串口号
            int count = DeviceDataParse.ReadInt32(data, ref index);
            int len = DeviceDataParse.ReadInt32(data, ref index);
            TimeOut = DeviceDataParse.ReadUInt32(data, ref index);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // The type is read before the data, so BytesToStringCommand can decode the
                    // bytes as hex or as GBK text.
                    int type = DeviceDataParse.ReadInt16(data, ref index);
                    int commandLen = DeviceDataParse.ReadInt32(data, ref index);
                    byte[] bs = DeviceDataParse.ReadBytes(data, ref index, 40);

                    PresetCommandInfoV2 preCmd = new PresetCommandInfoV2();
                    preCmd.CommandType = type;
                    // With a zero or negative length the entry keeps its empty default Command but
                    // still gets its type, so the list stays aligned with the device's slots.
                    if (commandLen > 0)
                    {
                        // A claimed length over the slot size is clamped, so 50 reads only the 40
                        // bytes present.
                        if (commandLen > bs.Length)
                        {
                            commandLen = bs.Length;
                        }
                        string strCommand = BytesToStringCommand(bs, commandLen, type);
                        preCmd.Command = strCommand;
                    }
                    CommandList.Add(preCmd);
                }
            }
        }
        /// <summary>
        /// 将本结构体转换为字节数组
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            // Writes the header in the order FromBytes reads it, with the third field fixed at 0.
            MemoryStream ms = new MemoryStream();
            ms.WriteObject(DeviceDataParse.ObjectToBytes(Com, FieldType.Int));//串口号
            ms.WriteObject(DeviceDataParse.ObjectToBytes(m_CommandList.Count, FieldType.Int));
            ms.WriteObject(DeviceDataParse.ObjectToBytes(0, FieldType.Int));
            ms.WriteObject(DeviceDataParse.ObjectToBytes(m_TimeOut, FieldType.UnsignedInt));
            for (int i = 0; i < 30; i++)
            {
                if (CommandList.Count > i)
                {
                    byte[] bs = StringCommandToBytes( CommandList[i].Command, CommandList[i].CommandType);
                    // A command that fails to convert is written as an empty slot of its type, so
                    // later records keep their place.
                    if (bs == null)
                    {
                        bs = new byte[0];
                    }
                    if (bs != null)
                    {
                        // Bytes past 40 are dropped and shorter data is zero-padded to the 40-byte
                        // area: 2 bytes are written as length 2, then those bytes and 38 zeros.
                        int len = bs.Length;
                        if (len > 40)
                        {
                            len = 40;
                        }
                        byte[] bs1 = new byte[40];
                        Array.Copy(bs, bs1, len);

                        // Slot order is type as a 16-bit value, then length, then the 40 padded
                        // bytes, matching the read order in FromBytes.
                        ms.WriteObject(DeviceDataParse.ObjectToBytes((short)CommandList[i].CommandType, FieldType.Short));
                        ms.WriteObject(DeviceDataParse.ObjectToBytes(len, FieldType.Int));
                        ms.WriteObject(bs1);
                    }
                }
                else
                {
                    // 46 zero bytes fill an unused slot: type 0, length 0 and 40 empty data bytes.
                    byte[] bs1 = new byte[46];
                    ms.WriteObject(bs1);
                }
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Type 0 parses spaced hex, so "0D 0A" gives 0D 0A. Any other type encodes the text as
        /// GBK, so "AT" gives 41 54. Any failure returns null, including an odd hex digit count, a
        /// non-hex pair, a null cmd or a GBK encoding the runtime cannot supply.
        /// </summary>
        public static byte[] StringCommandToBytes(string cmd, int commandType)
        {
            try
            {
                List<byte> bs = new List<byte>();
                if (commandType == 0)
                {
                    string tempStr = cmd.Replace(" ", "");
                    for (int i = 0; i < tempStr.Length; i += 2)
                    {
                        bs.Add(Convert.ToByte(tempStr[i].ToString() + tempStr[i + 1].ToString(), 16));
                    }
                }
                else 
                {
                    byte[] strTemp = Encoding.GetEncoding("GBK").GetBytes(cmd);
                    bs.AddRange(strTemp);
                }
                return bs.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reverses StringCommandToBytes: type 0 gives uppercase spaced hex, and any other type
        /// decodes the first len bytes as GBK. Null data, a len of 0 or less, or a len past the end
        /// of the data all return "".
        /// </summary>
        public static string BytesToStringCommand(byte[] data, int len, int commandType)
        {
            try
            {
                if (data != null
                       && len > 0)
                {
                    if (commandType == 0)
                    {
                        return BitConverter.ToString(data, 0, len).Replace("-", " ");
                    }
                    else 
                    {
                        return Encoding.GetEncoding("GBK").GetString(data, 0, len); 
                    }
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
