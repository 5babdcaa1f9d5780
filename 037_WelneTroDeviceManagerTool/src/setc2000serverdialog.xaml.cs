/*
 * Edits the list of IP/port pairs for C2000 servers and keeps it in step with a
 * C2000ServerConfig.xml file held on the device. On opening, the dialog downloads that file into
 * the local Config folder. Its Device elements are then read into C2000List, which is bound to the
 * grid. Add and Delete change only the in-memory collection. OK sends the whole list with
 * SetC2000Server, and only after the device reports success does it write the local XML and upload
 * that file back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Windows;
using LanraBex.Message;
using System.Windows.Controls;
using LanraBex.Entity;
using System.Windows;
using System.Collections.ObjectModel;
using WelneTro.Utility.MultiLanguage;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// SetC2000ServerDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetC2000ServerDialog : BasePopupDialog
    {
        #region 成员变量
        /// <summary>
        /// The default collection in the metadata is a single instance shared by every dialog until
        /// C2000List is assigned; the load callback assigns a fresh collection each time.
        /// </summary>
        public static readonly DependencyProperty C2000ListProperty = DependencyProperty.Register("C2000List", typeof(ObservableCollection<KeyValuePair<string, int>>), typeof(SetC2000ServerDialog), new UIPropertyMetadata(new ObservableCollection<KeyValuePair<string, int>>()));
        public ObservableCollection<KeyValuePair<string, int>> C2000List
        {
            get { return (ObservableCollection<KeyValuePair<string, int>>)GetValue(C2000ListProperty); }
            set { SetValue(C2000ListProperty, value); }
        }
        /// <summary>
        /// Used by every request. DownloadConfigFile and UploadConfigFile dereference it without a
        /// check, so with null the constructor's load throws into its catch and only the log shows
        /// it.
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication = null;
        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public SetC2000ServerDialog(LanraBexServerTcpCommunication comm)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.Header", this);
            m_Communication = comm;
            LoadC2000ServerConfig();
            // Binds whatever C2000List holds at this point; the load callback replaces the
            // collection and rebinds the grid, so the grid follows whichever of the two runs last.
            dgvList.ItemsSource = C2000List;
        }
        #endregion

        #region 事件
        #region btnAdd_Clicked
        /// <summary>
        /// 添加按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in a fixed order: IP present, port present, port in 1..65535, then no
                // duplicate. The first failure shows its message and adds nothing.
                if (string.IsNullOrEmpty(txtIP.Text))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.PlsInputIP", this));
                    return;
                }
                if (string.IsNullOrEmpty(txtPort.Value))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.PlsInputPort", this));
                    return;
                }
                // Convert.ToInt32 throws on non-numeric port text; the outer catch then shows the
                // exception message instead of PortValueError.
                if (Convert.ToInt32(txtPort.Value) < 1 || Convert.ToInt32(txtPort.Value) > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.PortValueError", this));
                    return;
                }
                foreach (var item in C2000List)
                {
                    // A duplicate is the same trimmed IP together with the same port, so one IP
                    // may appear with several different ports.
                    if (item.Key == txtIP.Text.Trim() && item.Value == Convert.ToInt32(txtPort.Value))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.C2000PortExists", this));
                        return;
                    }
                }
                KeyValuePair<string, int> kp = new KeyValuePair<string, int>(txtIP.Text.Trim(), Convert.ToInt32(txtPort.Value));
                C2000List.Add(kp);
                dgvList.ItemsSource = C2000List;
            }
            catch (Exception ex)
            {
                UiMessageBox.ShowDialog(ex.Message);
            }
        }
        #endregion

        #region btnDelete_Clicked
        /// <summary>
        /// 删除按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing rows from C2000List changes
            // dgvList.SelectedItems while it is being enumerated.
            var selectedItems = dgvList.SelectedItems.Cast<KeyValuePair<string, int>>().ToList();
            for (int i = 0; i < selectedItems.Count; i++)
            {
                KeyValuePair<string, int> kp = selectedItems[i];
                // KeyValuePair compares by value, so this removes the first entry equal to the
                // selected pair; btnAdd keeps pairs unique.
                C2000List.Remove(kp);
            }
        }
        #endregion

        #region btnOK_Clicked
        /// <summary>
        /// ok按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no connection the click does nothing and the dialog stays open.
            if (m_Communication != null)
            {
                if (C2000List != null)
                {
                    var bag = new LanraBexMessageBag(MessageId.SetC2000Server);
                    foreach (var item in C2000List)
                    {
                        bag.MessageData.Add(item);
                    }
                    // The local file is saved before it is uploaded because UploadConfigFile reads
                    // from disk; the dialog closes only after the success message is dismissed. On
                    // failure it stays open and shows the device error text.
                    m_Communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                        {
                            if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                            {
                                SaveC2000ServerConfig();
                                UploadConfigFile();
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.SettingSuccess", this), (r) =>
                                {
                                    this.DialogResult = DialogResult.OK;
                                });
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.SettingFail", this) + EnumHelper.GetText(rndMsg.Head.ErrorCode));
                            }
                        });
                }
                else
                {
                    SaveC2000ServerConfig();
                    this.DialogResult = DialogResult.OK;
                }
            }
        }
        #endregion

        #region btnCancel_Clicked
        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion
        #endregion

        #region 函数
        #region SaveC2000ServerConfig
        /// <summary>
        /// 保存C2000服务器配置信息
        /// </summary>
        private void SaveC2000ServerConfig()
        {
            try
            {
                XDocument xDoc = new XDocument();
                XDeclaration xDec = new XDeclaration("1.0", "utf-8", "yes");
                xDoc.Declaration = xDec;
                // Produces a document of the form <Config><Device IP="..."
                // Port="..."/>...</Config>, which is the layout LoadC2000ServerConfig reads back.
                XElement xRoot = new XElement("Config");
                xDoc.Add(xRoot);
                foreach (var item in C2000List)
                {
                    XElement xEle = new XElement("Device");
                    xEle.SetAttributeValue("IP", item.Key);
                    xEle.SetAttributeValue("Port", item.Value);
                    xRoot.Add(xEle);
                }
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\C2000ServerConfig.xml";
                if (File.Exists(filePath))
                {
                    //若文件存在，设置文件为正常类型（可读可写）
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
                xDoc.Save(filePath);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so btnOK still goes on to upload whatever file is on
                // disk.
                TestHelper.OutputMsg(ex.Message, true);
            }
        }
        #endregion

        #region LoadC2000ServerConfig
        /// <summary>
        /// 读取C2000服务器地址配置信息
        /// </summary>
        private void LoadC2000ServerConfig()
        {
            try
            {
                // The list is rebuilt only inside the download callback, so it reflects the
                // device's copy, or an empty list when the download removed the local file.
                DownloadConfigFile(() =>
                    {
                        C2000List = new ObservableCollection<KeyValuePair<string, int>>();
                        string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\C2000ServerConfig.xml";
                        if (File.Exists(filePath))
                        {
                            XmlReaderSettings settings = new XmlReaderSettings();
                            // DTDs are rejected and no resolver is set, so the reader fetches no
                            // external content.
                            settings.DtdProcessing = DtdProcessing.Prohibit;
                            settings.XmlResolver = null;
                            using (XmlReader reader = XmlReader.Create(filePath, settings))
                            {
                                XElement root = XElement.Load(reader);
                                if (root != null)
                                {
                                    foreach (XElement item in root.Elements("Device"))
                                    {
                                        // A Device element without an IP or Port attribute, or
                                        // with a non-numeric port, throws and ends the read.
                                        C2000List.Add(new KeyValuePair<string, int>(item.Attribute("IP").Value, Convert.ToInt32(item.Attribute("Port").Value)));
                                    }
                                }
                            }
                        }
                        dgvList.ItemsSource = C2000List;
                    });
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.Message, true);
            }
        }
        #endregion

        #region DownloadConfigFile
        /// <summary>
        /// 下载配置文件
        /// </summary>
        private void DownloadConfigFile(Action action)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(MessageId.DeviceFileDownload);
            bag.MessageData.Add("C2000ServerConfig.xml");
            // The reply carries the file name in MessageData[0], the byte length in [1] and the
            // content in [2], the same layout UploadConfigFile sends.
            m_Communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                {
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\" + rndMsg.MessageData[0].ToString();
                    // The name comes from the reply, so the resolved path is checked before any
                    // write or delete. A name that resolves outside Config leaves local files
                    // untouched, but the action still runs.
                    if (IsInsideConfigFolder(filePath))
                    {
                        if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                        {
                            // Count > 2 is required before index 2 is read. A zero length counts
                            // as 'no file' and falls through to deleting the local copy.
                            if (rndMsg.MessageData.Count > 2 && (int)rndMsg.MessageData[1] > 0)
                            {
                                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                                {
                                    BinaryWriter sw = new BinaryWriter(fs);
                                    sw.Write((byte[])rndMsg.MessageData[2]);
                                    sw.Close();
                                }
                            }
                            else
                            {
                                if (File.Exists(filePath))
                                {
                                    File.Delete(filePath);
                                }
                            }
                        }
                        else
                        {
                            // On a failed reply the local copy is removed, so the load that
                            // follows shows an empty list rather than stale entries.
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);//读取失败则删除本地文件
                            }
                        }
                    }
                    // The action runs after every reply that gets this far, whether the download
                    // succeeded or not.
                    if (action != null)
                        action();
                });
        }

        private static bool IsInsideConfigFolder(string filePath)
        {
            try
            {
                string configDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "Config\\");
                string fullPath = Path.GetFullPath(filePath);
                // GetFullPath collapses ".." segments before the prefix test. For example, "..\\x"
                // resolves to the base directory and fails the test. configDir ends with a
                // separator, so a sibling folder such as "ConfigX" does not match. The length test
                // rejects the Config folder itself, and names that make GetFullPath throw yield
                // false.
                return fullPath.StartsWith(configDir, StringComparison.OrdinalIgnoreCase) && fullPath.Length > configDir.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region UploadConfigFile
        /// <summary>
        /// 上传配置文件
        /// </summary>
        private void UploadConfigFile()
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\C2000ServerConfig.xml";
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader sr = new BinaryReader(fs);
                    byte[] fileData = new byte[fs.Length];
                    sr.Read(fileData, 0, fileData.Length);
                    sr.Close();
                    LanraBexMessageBag bag = new LanraBexMessageBag(MessageId.DeviceFileUpload);
                    bag.MessageData.Add("C2000ServerConfig.xml");
                    // Name, length and bytes are sent in that order, matching what
                    // DownloadConfigFile expects in a reply.
                    bag.MessageData.Add(fileData.Length);
                    bag.MessageData.Add(fileData);
                    m_Communication.SendMessageBag(bag, (communicator, rndMsg, sndMsg) =>
                        {
                            // An upload failure is only logged; by then the dialog may already
                            // have shown success.
                            if (rndMsg.Head.ErrorCode != ResponseResult.Success)
                            {
                                TestHelper.OutputMsg("配置文件C2000ServerConfig.xml上传失败，原因：" + EnumHelper.GetText(rndMsg.Head.ErrorCode), true);
                            }
                        });
                }
            }
        }
        #endregion
        #endregion
    }
}
