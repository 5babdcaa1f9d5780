/*
 * Reads and writes the preset command lists for each serial port of one device, in a wizard dialog
 * with one page per port. Init sets the port count from the model config and seeds an empty record
 * for each port. On first load a pool thread fetches each port's 1336-byte record, parses it with
 * ComPresetCommandInfo.FromBytes and stores it in the shared dictionary, and the UI thread then
 * fills the first page. Finished serializes each record with ToBytes, sends it, and applies the
 * settings once every port is accepted. Commands appear as spaced hex text on screen and as raw
 * bytes on the wire.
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
    public class PresetCommandDialog : BaseSettingDialog
    {
        /// <summary>
        /// Every send is addressed by this device's MAC address, and its model id sets the port
        /// count and is passed to each page.
        /// </summary>
        private NetDevice m_Device;
        /// <summary>
        /// Number of ports and pages. It stays 1 unless the model config gives a positive count.
        /// </summary>
        private int m_ComCount = 1;
        /// <summary>
        /// Maps a 0-based port index to its command record. Init puts an entry at every index, the
        /// load thread replaces entries, and Finished sends them, so the UI and worker threads
        /// share the same objects.
        /// </summary>
        private Dictionary<int, ComPresetCommandInfo> m_ComPresetCommandInfoList = new Dictionary<int, ComPresetCommandInfo>();

        /// <summary>
        /// Loaded is subscribed before Init builds the pages, so the device read starts only once
        /// the dialog is shown.
        /// </summary>
        public PresetCommandDialog(NetDevice device)
        {
            m_Device = device;
            this.Loaded += PresetCommandDialog_Loaded;
            Init();
        }

        /// <summary>
        /// Busy overlay shown while the load and save threads run; both paths hide it again on the
        /// UI thread.
        /// </summary>
        private LoadingControl m_LoadingControl = new LoadingControl();

        /// <summary>
        /// Init puts a default record, with Com set to its index, into the dictionary for every
        /// port, so each index exists even if the device read fails. Page titles number ports from
        /// 1 while Com is 0-based, so port index 0 shows as 串口1.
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
                PresetCommandPage page = new PresetCommandPage(m_Device.ModelId);
                page.WizardContentTitle = string.Format("串口{0}", i + 1);
                AddContentControl(page);
                m_ComPresetCommandInfoList[i] = new ComPresetCommandInfo() 
                {
                    Com=i
                };
            }

            m_LoadingControl.Visibility = Visibility.Collapsed;
            AddTopContentControl(m_LoadingControl);
        }

        private void PresetCommandDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes first, so the device read runs only on the first Loaded
            // event.
            this.Loaded -= PresetCommandDialog_Loaded;
            ShowLoadingControl("正在获取配置...");
            // Each device call blocks for up to 2000 ms, so the calls run on a pool thread to keep
            // the UI responsive.
            ThreadPool.QueueUserWorkItem((obj) => 
            {
                bool isSuccess = true;
                // Each port is tried once; a reply with the wrong port number is swapped for an
                // empty entry and marks the load failed, and a failed send keeps the default from
                // Init.
                for (int i = 0; i < m_ComCount; i++)
                {
                    // The port index is sent as four bytes in reversed BitConverter order, which
                    // on a little-endian host puts the most significant byte first: port 1 becomes
                    // 00 00 00 01.
                    byte[]bs = BitConverter.GetBytes(i);
                    Array.Reverse(bs);
                    // The buffer is sized to the fixed record that ToBytes produces, and len
                    // starts at that size and is passed by ref.
                    byte[] recebs = new byte[1336];
                    int len = recebs.Length;
                    bool bRet = C2000API.SendDataToC2000(m_Device.MACAddress, (int)CommandType.GetPresetCommmand, bs, bs.Length, recebs, ref len, 2000);
                    if (bRet)
                    {
                        ComPresetCommandInfo presetCommand = new ComPresetCommandInfo();
                        // The reply echoes its port number, and comparing it with i rejects a
                        // record that belongs to another port.
                        presetCommand.FromBytes(recebs);
                        if (presetCommand.Com == i)
                        {
                            m_ComPresetCommandInfoList[i] = presetCommand;
                        }
                        else 
                        {
                            isSuccess = false;
                            m_ComPresetCommandInfoList[i] = new ComPresetCommandInfo()
                            {
                                Com=i
                            };
                        }
                        // Pauses after each successful reply before the next port is queried.
                        System.Threading.Thread.Sleep(100);
                    }
                    else 
                    {
                        isSuccess = false;
                    }
                }
                // Page updates and message boxes have to run on the UI thread, so the results are
                // handed over through the dispatcher.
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
        /// Returns the dictionary's own object rather than a copy, so anything written into it is
        /// what Finished later sends. An index with no entry, such as 5 on a two-port device, gets
        /// a fresh record with Com 0 that is not stored.
        /// </summary>
        public override object GetWizardParameters(int index)
        {
            ComPresetCommandInfo presetCommand = null;
            if (!m_ComPresetCommandInfoList.TryGetValue(index, out presetCommand))
            {
                presetCommand = new ComPresetCommandInfo();
            }
            return presetCommand;
        }

        public override void Finished(Action<bool> action)
        {
            // Saves the ports in order on a pool thread and reports the result through action on
            // the UI thread; action may be null.
            ShowLoadingControl("正在保存配置...");
            ThreadPool.QueueUserWorkItem((obj) => 
            {
                for (int i = 0; i < m_ComCount; i++)
                {
                    ComPresetCommandInfo presetCommand = null;
                    if (m_ComPresetCommandInfoList.TryGetValue(i, out presetCommand))
                    {
                        byte[] setbs = presetCommand.ToBytes();
                        // The device answers with a 4-byte status, and only a value of 1 counts as
                        // accepted, so a send that succeeds with any other reply is still a
                        // failure.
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
                        // The first port that fails ends the save: later ports are not sent and
                        // ApplySetting is not called. The message numbers ports from 1, so a
                        // failure at i = 1 reads 串口2.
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
                // After every port is accepted, waits one second, then asks the device to apply
                // the stored settings with a 1000 ms timeout before reporting success.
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
    /// One port's preset commands as exchanged with the device: the port index, a send interval and
    /// up to 30 commands held as hex text.
    /// </summary>
    public class ComPresetCommandInfo : BasePropertyChangedNotifier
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

        private uint m_TimeOut=2000;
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
        /// Each string is one command as space-separated hex bytes. FromBytes appends to this list,
        /// so it expects a fresh object.
        /// </summary>
        private List<string> m_CommandList = new List<string>();
        /// <summary>
        /// 预置命令列表
        /// </summary>
        public List<string> CommandList//预置命令列表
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
            // Reads the header in the order ToBytes writes it: port, command count, a field that
            // ToBytes always writes as 0, then the interval. Each command then takes a 4-byte
            // length and a 40-byte data slot.
            int index = 0;
            Com = DeviceDataParse.ReadInt32(data, ref index);//串口号
            int count = DeviceDataParse.ReadInt32(data, ref index);
            int len = DeviceDataParse.ReadInt32(data, ref index);
            TimeOut = DeviceDataParse.ReadUInt32(data, ref index);
            // Only count slots are read, so the trailing empty slots of the fixed record are
            // skipped.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    int commandLen = DeviceDataParse.ReadInt32(data, ref index);
                    byte[] bs = DeviceDataParse.ReadBytes(data, ref index, 40);
                    if (commandLen > 0)
                    {
                        // A length above the slot size is clamped, so a claimed 50 bytes shows
                        // only the 40 bytes the slot holds.
                        if (commandLen > bs.Length)
                        {
                            commandLen = bs.Length;
                        }
                        string strCommand = BytesToStringCommand(bs, commandLen);
                        CommandList.Add(strCommand);
                    }
                    else 
                    {
                        // A zero or negative length still adds an empty entry, so the list keeps
                        // one item for each slot the device counted.
                        CommandList.Add("");
                    }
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
            // Always writes 30 slots for a fixed size of 16 + 30 * 44 = 1336 bytes. A command that
            // fails to convert writes an empty slot, so later slots stay in place.
            for (int i = 0; i < 30; i++)
            {
                if (CommandList.Count > i)
                {
                    byte[] bs = StringCommandToBytes(CommandList[i]);
                    if (bs != null)
                    {
                        int len = bs.Length;
                        // Converted bytes past 40 are dropped and shorter ones are zero-padded: 3
                        // bytes are written as length 3, then those bytes and 37 zeros.
                        if (len > 40)
                        {
                            len = 40;
                        }
                        byte[] bs1 = new byte[40];
                        Array.Copy(bs, bs1, len);

                        ms.WriteObject(DeviceDataParse.ObjectToBytes(len, FieldType.Int));
                        ms.WriteObject(bs1);
                    }
                    else
                    {
                        // 44 zero bytes are a length of 0 followed by an empty 40-byte data area.
                        ms.WriteObject(new byte[44]);
                    }
                }
                else
                {
                    byte[] bs1 = new byte[44];
                    ms.WriteObject(bs1);
                }
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Removes all spaces and parses the text two hex digits at a time, so "01 a2 FF" and
        /// "01A2FF" both give 01 A2 FF. A failure returns null instead of throwing: an odd digit
        /// count such as "ABC" runs past the end, a non-hex pair fails Convert.ToByte, and a null
        /// string fails on Replace. An empty string gives an empty array, not null.
        /// </summary>
        public static byte[] StringCommandToBytes(string cmd)
        {
            try
            {
                List<byte> bs = new List<byte>();
                string tempStr = cmd.Replace(" ", "");
                for (int i = 0; i < tempStr.Length; i += 2)
                {
                    bs.Add(Convert.ToByte(tempStr[i].ToString() + tempStr[i + 1].ToString(), 16));
                }
                return bs.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Renders the first len bytes as uppercase hex separated by spaces, the form
        /// StringCommandToBytes reads back: bytes 01 A2 FF become "01 A2 FF". Returns "" for null
        /// data, for a len of 0 or less, or for a len past the end of data.
        /// </summary>
        public static string BytesToStringCommand(byte[] data, int len)
        {
            try
            {
                if (data != null
                       && len > 0)
                {
                    return BitConverter.ToString(data, 0, len).Replace("-", " ");
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
