/*
 * Maps device model numbers to default-setting XML files and applies those defaults to a device.
 * The files are listed in an index file under the application's Config\DefaultSetting folder. The
 * single instance reads the index once, when it is created, into a lock-guarded dictionary, and
 * SaveDefaultSettingFile updates the index file and the dictionary together. DeviceDefaultSetting
 * reads the device's details and uses the model's own file, or else a shared batch file whose
 * network, socket and serial values are copied onto each channel. On the UI dispatcher it then
 * optionally verifies the device password, writes the settings back and reports through the
 * callback. Load and save errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using LanraBex.Entity;
using LanraBex.Helper;
using WelneTro.Utility.MultiLanguage;
using LanraBex.DeviceAPI;
using LanraBex.Windows.Dialog;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 默认设置管理器
    /// </summary>
    public class DefaultSettingManager
    {
        /// <summary>
        /// Backing field for Single; it stays null until the first read, and that read runs the
        /// constructor and so reads the index file from disk.
        /// </summary>
        private static DefaultSettingManager s_Manager = null;
        /// <summary>
        /// 单例模式
        /// </summary>
        public static DefaultSettingManager Single
        {
            get 
            {
                if (s_Manager == null)
                {
                    s_Manager = new DefaultSettingManager();
                }
                return s_Manager;
            }
        }

        
        /// <summary>
        /// Key is the device model number and value is the full path of that model's
        /// default-setting file. The loader keeps the first entry per model, while
        /// SaveDefaultSettingFile overwrites the entry and stores fileName exactly as passed.
        /// </summary>
        private Dictionary<int, string> m_DefaultSettingFileList = new Dictionary<int, string>();
        /// <summary>
        /// Guards every read and write of the dictionary; the XML file reads and writes themselves
        /// happen outside this lock.
        /// </summary>
        private readonly object m_DefaultSettingFileListLock = new object();

        private DefaultSettingManager()
        {
            LoadDefaultSetting();
        }

        /// <summary>
        /// Rebuilds the dictionary from the index. An Item counts only when it has an integer Model
        /// and a non-empty File, and the file name is resolved against the settings folder. For
        /// example, &lt;Item Model="5" File="a.xml"/&gt; maps 5 to
        /// &lt;base&gt;\Config\DefaultSetting\a.xml. With no index file the dictionary stays empty,
        /// so every model later falls back to the batch file.
        /// </summary>
        private void LoadDefaultSetting()
        {
            lock (m_DefaultSettingFileListLock)
            {
                // Cleared under the lock before reading, so a reload never mixes old entries with
                // new ones.
                m_DefaultSettingFileList.Clear();
            }
            string settingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\DefaultSetting");            
            string fileConfigName = Path.Combine(settingDirectory, "DefaultSettingConfig.xml");
            
            if (File.Exists(fileConfigName))
            {
                try
                {
                    // A malformed index throws here and is logged by the catch below, leaving the
                    // dictionary empty.
                    XElement xml = XElement.Load(fileConfigName);
                    if (xml != null)
                    {
                        foreach (XElement xmlItem in xml.Elements("Item"))
                        {
                            if (xmlItem.Attribute("Model") != null && xmlItem.Attribute("File") != null)
                            {
                                int model = 0;
                                // Items whose Model is not an integer, such as "abc", are skipped
                                // silently.
                                if (int.TryParse(xmlItem.Attribute("Model").Value, out model))
                                {
                                    string file = xmlItem.Attribute("File").Value;
                                    if (!string.IsNullOrEmpty(file))
                                    { 
                                        lock(m_DefaultSettingFileListLock)
                                        {
                                            // When two Items share a Model, the first one in
                                            // document order wins and later ones are ignored.
                                            if(!m_DefaultSettingFileList.ContainsKey(model))
                                            {
                                                m_DefaultSettingFileList.Add(model, Path.Combine(settingDirectory, file));
                                            }
                                        }
                                    }
                                }
                            }
                        }                     
                    }   
                }
                catch (Exception ex)
                {
                    // Entries added before an exception inside the loop remain in the dictionary.
                    TestHelper.WriteLog("LoadDefaultSetting出错，原因：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 保存默认设置数据文件
        /// </summary>
        /// <param name="model">设备Model</param>
        /// <param name="fileName">默认设置数据文件名</param>
        public void SaveDefaultSettingFile(int model, string fileName)
        {
            // Same folder and index file name that LoadDefaultSetting reads, so a saved entry is
            // found on the next load.
            string settingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\DefaultSetting");
            string fileConfigName = Path.Combine(settingDirectory, "DefaultSettingConfig.xml");
            // Only the name part of fileName goes into the index, and the loader later joins it
            // with the settings folder. Until then, the dictionary holds fileName as passed, which
            // may point elsewhere.
            FileInfo fileInfo = new FileInfo(fileName);
            // If the index file does not exist, nothing is written and the dictionary is left
            // unchanged; no new index is created.
            if (File.Exists(fileConfigName))
            {
                try
                {
                    XElement xml = XElement.Load(fileConfigName);
                    // Models are compared as strings, so an attribute written as "05" does not
                    // match model 5, and a new Item is appended instead.
                    IEnumerable<XElement> items = xml.Elements("Item").Where(tempElement => tempElement != null && tempElement.Attribute("Model").Value == model.ToString());
                    if (items != null && items.Count() > 0)
                    {
                        // Only the first matching Item is updated; any duplicates for the same
                        // model keep their old File value.
                        XElement item = items.First();
                        item.SetAttributeValue("File", fileInfo.Name);
                    }
                    else
                    {
                        XElement item = new XElement("Item");
                        item.SetAttributeValue("Model", model.ToString());
                        item.SetAttributeValue("File", fileInfo.Name);
                        xml.Add(item);
                    }
                    // The index is saved before the dictionary is touched, so a failed save leaves
                    // the in-memory mapping as it was.
                    xml.Save(fileConfigName);
                    lock (m_DefaultSettingFileListLock)
                    {
                        if (m_DefaultSettingFileList.ContainsKey(model))
                        {
                            // Replaces an existing mapping, unlike the loader, which keeps the
                            // first one.
                            m_DefaultSettingFileList[model] = fileName;
                        }
                        else
                        {
                            m_DefaultSettingFileList.Add(model, fileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.WriteLog("SaveDefaultSettingFile出错，原因:" + ex.Message);
                }
            }           
        }

        /// <summary>
        /// 获取默认设置数据文件
        /// </summary>
        private string GetDefaultSettingFile(int model)
        {
            // An empty string means no mapping; DeviceDefaultSetting treats it as the signal to
            // use the shared batch file.
            string fileName = "";
            lock (m_DefaultSettingFileListLock)
            {
                if (m_DefaultSettingFileList.ContainsKey(model))
                {
                    fileName = m_DefaultSettingFileList[model];
                }                
            }
            return fileName;
        }

        /// <summary>
        /// 设备默认设置
        /// </summary>
        /// <param name="mac">设备MAC</param>
        /// <param name="action">回调函数</param>
        public void DeviceDefaultSetting(string mac, Action<bool, string> action)
        {
            // Device details are looked up by MAC; a null result ends with the
            // CannotGetDeviceParam message.
            BaseDeviceObject device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
            if (device != null)
            {
                string settingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\DefaultSetting");
                // ModelId is cast to int because the dictionary is keyed by the integer model
                // number from the index.
                string settingFileName = GetDefaultSettingFile((int)device.ModelId);
                bool isBatch = false;
                // No per-model file means batch mode, in which the shared DefaultSettingFile.xml
                // supplies one set of values that is spread across all of the device's channels.
                if (string.IsNullOrEmpty(settingFileName))
                {
                    settingFileName = Path.Combine(settingDirectory, "DefaultSettingFile.xml");
                    isBatch = true;
                }
                   
                // Checked for both the per-model and the batch file; a missing file is reported as
                // DefaultSettingDataNotExist.
                if (File.Exists(settingFileName))
                {
                    string msg = "";
                    bool result = false;
                    if (isBatch)
                    {
                        // Empty parameter objects that the batch import fills in and that are then
                        // copied onto the device below.
                        NetWorkParameters netWorkPara = new NetWorkParameters();
                        SocketParameters socketPara = new SocketParameters();
                        ComParameters comPara = new ComParameters();
                        // These starting values are replaced by the import's out parameters and
                        // only decide whether socket ports are incremented.
                        bool isAutoCalc = true;
                        bool isAutoCalcPeerPort = true;
                        result = ImportAndExportManager.Singleton.ImportBatchComSettingCinfig(
                              settingFileName, netWorkPara, socketPara, comPara, out isAutoCalc, out isAutoCalcPeerPort, out msg);
                        if (result)
                        {
                            if (device.NetWorkList != null)
                            {
                                // Each network slot receives the imported network parameters.
                                for (int i = 0; i < device.NetWorkList.Length; i++)
                                {
                                    device.NetWorkList[i] = netWorkPara;
                                }
                            }

                            if (device.SocketList != null)
                            {
                                // The first socket takes the imported ports. Each later socket
                                // adds one to a port only when that port's auto-calc flag is set,
                                // wrapping to 8000 past 65535. For example, a local port of 65534
                                // over three sockets gives 65534, 65535, 8000, while a peer port
                                // without auto-calc stays the same on all three.
                                int autoLocalPort = socketPara.LocalPort;
                                int autoPeerPort = socketPara.PeerPort;
                                // isFirst makes both increments skip socket 0, so the imported
                                // port values are used unchanged there.
                                bool isFirst = true;
                                for (int i = 0; i < device.SocketList.Length; i++)
                                {
                                    if (isAutoCalc && !isFirst)
                                    {
                                        autoLocalPort += 1;
                                        if (autoLocalPort > 65535)
                                        {
                                            autoLocalPort = 8000;
                                        }
                                    }
                                    if (isAutoCalcPeerPort && !isFirst)
                                    {
                                        autoPeerPort += 1;
                                        if (autoPeerPort > 65535)
                                        {
                                            autoPeerPort = 8000;
                                        }
                                    }
                                    if (isFirst)
                                    {
                                        isFirst = false;
                                    }

                                    device.SocketList[i].LocalPort = autoLocalPort;
                                    device.SocketList[i].WorkMode = socketPara.WorkMode;
                                    device.SocketList[i].PeerName = socketPara.PeerName;
                                    device.SocketList[i].PeerPort = autoPeerPort;
                                    device.SocketList[i].UseSocket = socketPara.UseSocket;
                                    device.SocketList[i].UDPMulticastIP = socketPara.UDPMulticastIP;
                                }
                            }

                            if (device.ComList != null)
                            {
                                for (int i = 0; i < device.ComList.Length; i++)
                                {
                                    device.ComList[i].Baudrate = comPara.Baudrate;
                                    device.ComList[i].Databit = comPara.Databit;
                                    device.ComList[i].Parity = comPara.Parity;
                                    device.ComList[i].Stopbit = comPara.Stopbit;
                                    // The model's first serial work mode is used when the model
                                    // config lists any; otherwise the channel keeps the work mode
                                    // it already had.
                                    DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)device.ModelId);
                                    if (modelConfig != null && modelConfig.ComWorkModeList != null && modelConfig.ComWorkModeList.Count > 0)
                                    {
                                        device.ComList[i].WorkMode = modelConfig.ComWorkModeList[0].Key;
                                    }
                                    device.ComList[i].FlowCtrl = comPara.FlowCtrl;
                                    device.ComList[i].IntervalTimeout = comPara.IntervalTimeout;
                                    device.ComList[i].MaxFrameLength = comPara.MaxFrameLength;
                                    device.ComList[i].TotalTimeout = comPara.TotalTimeout;
                                    device.ComList[i].CollectCycle = comPara.CollectCycle;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A per-model file is imported directly into the device object, with no
                        // per-channel copying.
                        result = ImportAndExportManager.Singleton.ImportComSettingConfig(settingFileName, device, out msg);
                    }
                    if (result)
                    {
                        // The verification, the possible dialog and the write run through the WPF
                        // dispatcher, because a password dialog may have to be shown.
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            bool isVerifyResult = true;
                            // Password verification is done only for the model and firmware
                            // version combinations that the model manager flags.
                            if (DeviceModelManager.Singleton.IsVerifyC2000Password((int)device.ModelId, device.Version))
                            {
                                isVerifyResult = false;
                                // Calls into C2000API are made while holding its shared lock, so
                                // they are serialised with other users of that API.
                                lock (C2000API.s_C2000APILock)
                                {
                                    isVerifyResult = C2000API.VerifyC2000Password(device.MAC, device.VerifyPassword, 500);
                                }
                                // When automatic verification fails, the user is asked through a
                                // dialog. Only an OK result goes on to write the settings; any
                                // other result reports ParamSettingFailed.
                                if (!isVerifyResult)
                                {
                                    VerifyC2000PasswordDialog verifyPwdDialog = new VerifyC2000PasswordDialog(device.MAC);
                                    verifyPwdDialog.ShowDialog((object obj, UiWindowStateChangedEventArgs args) =>
                                    {
                                        if (verifyPwdDialog.DialogResult == DialogResult.OK)
                                        {
                                            // Same write-and-report sequence as the one below; it
                                            // is used after a successful password dialog.
                                            DeviceSettingManager.Singleton.SetDeviceDetailInfo(
                                                 device, (setResult) =>
                                                 {
                                                     if (action != null)
                                                     {
                                                         if (setResult)
                                                         {
                                                             action(true, "");
                                                         }
                                                         else
                                                         {
                                                             string settingErrorMsg = "";
                                                             // On failure, the API's last setting error is turned
                                                             // into text when it indicates failure; otherwise a
                                                             // generic ParamSettingFailed message is used.
                                                             SettingErrorCode settingErrorCode = (SettingErrorCode)C2000API.GetLastSettingError();
                                                             if (settingErrorCode.IsFailed())
                                                             {
                                                                 settingErrorMsg = Services.GetText(settingErrorCode);
                                                             }
                                                             else
                                                             {
                                                                 settingErrorMsg = MultiLanguageHelper.GetMultiLanguage("DefaultSettingManager.ParamSettingFailed", this);
                                                             }
                                                             action(false, settingErrorMsg);
                                                         }
                                                     }
                                                 });
                                        }
                                        else
                                        {
                                            if (action != null)
                                            {
                                                action(false, MultiLanguageHelper.GetMultiLanguage("DefaultSettingManager.ParamSettingFailed", this));
                                            }
                                        }
                                    }, false, false);
                                }
                            }
                            // Stays true when no verification is required or the automatic check
                            // passed; the dialog path leaves it false, so the settings are written
                            // only once.
                            if (isVerifyResult)
                            {
                                DeviceSettingManager.Singleton.SetDeviceDetailInfo(
                                     device, (setResult) =>
                                     {
                                         // A null callback still lets the settings be written;
                                         // only the outcome report is skipped.
                                         if (action != null)
                                         {
                                             if (setResult)
                                             {
                                                 action(true, "");
                                             }
                                             else
                                             {
                                                 string settingErrorMsg = "";
                                                 // Read right after the write fails, so the code
                                                 // reflects that write before other C2000API calls
                                                 // can change it.
                                                 SettingErrorCode settingErrorCode = (SettingErrorCode)C2000API.GetLastSettingError();
                                                 if (settingErrorCode.IsFailed())
                                                 {
                                                     settingErrorMsg = Services.GetText(settingErrorCode);
                                                 }
                                                 else
                                                 {
                                                     settingErrorMsg = MultiLanguageHelper.GetMultiLanguage("DefaultSettingManager.ParamSettingFailed", this);
                                                 }
                                                 action(false, settingErrorMsg);
                                             }
                                         }
                                     });
                            }
                        }));
                        
                    }
                    else
                    {
                        // An import failure in either batch or per-model mode is reported as
                        // LoadDefaultSettingFailed, and the device is not written.
                        if (action != null)
                        {
                            action(false, MultiLanguageHelper.GetMultiLanguage("DefaultSettingManager.LoadDefaultSettingFailed", this));
                        }
                    }
                }
                else
                { 
                    // Reached when neither the model's own file nor the batch file exists on disk.
                    if (action != null)
                    {
                        action(false, MultiLanguageHelper.GetMultiLanguage("DefaultSettingManager.DefaultSettingDataNotExist", this));
                    }
                }               
            }
            else
            {
                // Reached when no device details are found for the given MAC.
                if (action != null)
                {
                    action(false, MultiLanguageHelper.GetMultiLanguage("DefaultSettingManager.CannotGetDeviceParam", this));
                }
            }
        }

    }
}
