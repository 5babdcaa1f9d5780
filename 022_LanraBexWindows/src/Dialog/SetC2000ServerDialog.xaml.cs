/*
 * Edits a list of IP and port pairs and sends it to a server over LanraBexServerTcpCommunication.
 * On construction, the dialog requests a config file by name and writes the returned bytes into
 * the local Config folder, or deletes the local copy when nothing usable comes back. It then
 * rebuilds the list from that XML file in the reply callback. The user adds and removes pairs in
 * C2000List, which backs the grid. OK sends the whole list in one message, and on success saves it
 * to the same XML file and uploads that file back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Helper;
using LanraBex.Message;
using LanraBex.Windows.Controls;
using System.Xml.Linq;
using LanraBex.Windows.Controls.Editor;

namespace LanraBex.Windows.Dialog
{
    public partial class SetC2000ServerDialog : BasePopupDialog
    {
        /// <summary>
        /// Until the load callback assigns a new collection, the getter returns the metadata's
        /// default instance, and that instance is shared by every instance of this dialog.
        /// </summary>
        public static readonly DependencyProperty C2000ListProperty = DependencyProperty.Register(
           "C2000List",
           typeof(ObservableCollection<KeyValuePair<string, int>>),
           typeof(SetC2000ServerDialog),
           new UIPropertyMetadata(new ObservableCollection<KeyValuePair<string, int>>()));
        public ObservableCollection<KeyValuePair<string, int>> C2000List
        {
            get { return (ObservableCollection<KeyValuePair<string, int>>)GetValue(C2000ListProperty); }
            set { SetValue(C2000ListProperty, value); }
        }
        /// <summary>
        /// Supplied by the caller and used by the OK, download and upload steps. btnOK_Click does
        /// nothing when it is null.
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;

        public SetC2000ServerDialog(LanraBexServerTcpCommunication comm)
        {
            InitializeComponent();

            this.Header = MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.Header", this);
            m_Communication = comm;
            // The download reply can arrive after this call returns. Its callback creates a new
            // collection and rebinds the grid, so the binding on the next line may show the
            // default collection until then.
            LoadC2000ServerConfig();

            dgvList.ItemsSource = this.C2000List;
        }

        #region 事件
        //确认添加C2000设备
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The IP text is only checked for being empty here. It is trimmed before
                // comparison and storage.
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
                // Convert.ToInt32 throws on non-numeric text, and the catch below shows that
                // message. A port outside 1..65535 is refused.
                if (Convert.ToInt32(txtPort.Value) < 1 || Convert.ToInt32(txtPort.Value) > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.PortValueError", this));
                    return;
                }

                // The duplicate check compares the trimmed IP text and the numeric port. For
                // example, an IP typed with surrounding spaces and port 502 matches a stored pair
                // with the same trimmed text and port 502. IP text comparison is exact and
                // case-sensitive.
                foreach (var item in C2000List)
                {
                    if (item.Key == txtIP.Text.Trim() && item.Value == Convert.ToInt32(txtPort.Value))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.C2000PortExists", this));
                        return;
                    }
                }
                KeyValuePair<string, int> kvp = new KeyValuePair<string, int>(txtIP.Text.Trim(), Convert.ToInt32(txtPort.Value));
                C2000List.Add(kvp);
                dgvList.ItemsSource = this.C2000List;
            }
            catch (Exception ex)
            {
                UiMessageBox.ShowDialog(ex.Message);
            }
        }
        //删除C2000设备
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list before removing, because SelectedItems changes as
            // rows leave the collection. KeyValuePair is a struct, so Remove deletes the first
            // pair that is equal in both IP and port.
            List<KeyValuePair<string, int>> selected = dgvList.SelectedItems.Cast<KeyValuePair<string, int>>().ToList();
            for (int i = 0; i < selected.Count; i++)
            {
                KeyValuePair<string, int> kvp = selected[i];
                C2000List.Remove(kvp);
            }
        }
        //确认修改C2000列表
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_Communication != null)
            {
                if (C2000List != null)
                {
                    // The whole current list is sent, one pair per data item. The server's reply
                    // decides whether anything is saved locally.
                    LanraBexMessageBag messageBag = new LanraBexMessageBag(131074);
                    foreach (KeyValuePair<string, int> item in C2000List)
                    {
                        messageBag.MessageData.Add(item);
                    }
                    m_Communication.SendMessageBag(messageBag, new SendBagCallback((comm, rndMsg, sndMsg) =>
                    {
                        // On success, the list is saved first and then uploaded. UploadConfigFile
                        // reads the file that SaveC2000ServerConfig just wrote, so reversing the
                        // two calls would upload the previous contents. The dialog closes with OK
                        // only after the success message is dismissed. On failure, the dialog
                        // stays open and shows the error text.
                        if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                        {
                            SaveC2000ServerConfig();//保存配置
                            UploadConfigFile();

                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.SettingSuccess", this), (result) =>
                            {
                                this.DialogResult = DialogResult.OK;
                            });
                        }
                        else
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetC2000ServerDialog.SettingFail", this) + Services.GetText(rndMsg.Head.ErrorCode));
                    }), 100000);
                }
                else
                {
                    SaveC2000ServerConfig();//保存配置

                    this.DialogResult = DialogResult.OK;
                }
            }
        }
        //取消修改C2000列表
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
        #endregion 事件

        #region 保存和加载C2000列表到本地配置文件
        /// <summary>
        /// 保存C2000列表到本地配置文件
        /// </summary>
        private void SaveC2000ServerConfig()
        {
            // Builds a Config root with one Device element, carrying IP and Port attributes, per
            // pair. This is the shape LoadC2000ServerConfig reads. Any exception is logged and
            // swallowed, so the caller goes on to upload whatever file is on disk.
            try
            {
                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");


                XElement root = new XElement("Config");
                doc.Add(root);

                foreach (KeyValuePair<string, int> item in C2000List)
                {
                    XElement xDevice = new XElement("Device");
                    xDevice.SetAttributeValue("IP", item.Key);
                    xDevice.SetAttributeValue("Port", item.Value);
                    root.Add(xDevice);
                }

                string filepath = AppDomain.CurrentDomain.BaseDirectory + "Config\\C2000ServerConfig.xml";
                if (File.Exists(filepath))
                {
                    File.SetAttributes(filepath, FileAttributes.Normal);//删除文件属性为可普通属性，否则文件删除不了
                    File.Delete(filepath);
                }
                doc.Save(filepath);
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog(ex.Message);
            }
        }
        /// <summary>
        /// 加载C2000列表
        /// </summary>
        private void LoadC2000ServerConfig()
        {
            try
            {
                DownloadConfigFile(() =>
                {
                    // Each load builds a new collection and rebinds the grid, discarding earlier
                    // entries. A missing file gives an empty list.
                    C2000List = new ObservableCollection<KeyValuePair<string, int>>();
                    string filepath = AppDomain.CurrentDomain.BaseDirectory + "Config\\C2000ServerConfig.xml";
                    if (File.Exists(filepath))
                    {
                        XElement root = XElement.Load(filepath);
                        if (root != null)
                        {
                            IEnumerable<XElement> listDevices = root.Elements("Device");
                            foreach (XElement xDevice in listDevices)
                            {
                                // Every Device element must carry both IP and Port attributes, and
                                // Port must parse as an int.
                                C2000List.Add(new KeyValuePair<string, int>(xDevice.Attribute("IP").Value, Convert.ToInt32(xDevice.Attribute("Port").Value)));
                            }
                        }
                    }

                    dgvList.ItemsSource = this.C2000List;
                });
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog(ex.Message);
            }
        }
        //从设备下载配置文件
        private void DownloadConfigFile(Action action)
        {
            // The request carries only the file name. The reply is read as item 0 = file name,
            // item 1 = byte count, and item 2 = the bytes.
            LanraBexMessageBag messageBag = new LanraBexMessageBag(327682);
            messageBag.MessageData.Add("C2000ServerConfig.xml");
            //从设备下载配置文件
            m_Communication.SendMessageBag(messageBag, new SendBagCallback((comm, rndMsg, sndMsg) =>
            {
                string configFolder = AppDomain.CurrentDomain.BaseDirectory + "Config\\";
                // The file name comes from the reply, not the request. It is joined to the Config
                // folder and checked before any write or delete.
                string filepath = configFolder + rndMsg.MessageData[0].ToString();
                if (IsPathInsideFolder(configFolder, filepath))
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                    {
                        // Writes only when the reply has more than two items and a positive byte
                        // count, and FileMode.Create replaces any existing file. A successful
                        // reply without content, like an error reply, deletes the local file, so
                        // the load step finds none and shows an empty list.
                        if (rndMsg.MessageData.Count > 2 && ((int)rndMsg.MessageData[1]) > 0)
                        {
                            // 利用System.IO.BinaryWriter类将服务端传递过来的byte数据转换写入文件
                            using (FileStream fs = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                            {
                                BinaryWriter bw = new BinaryWriter(fs);
                                bw.Write((byte[])rndMsg.MessageData[2]);
                                bw.Close();
                            }
                        }
                        else
                        {
                            if (File.Exists(filepath))
                            {
                                File.Delete(filepath);
                            }
                        }
                    }
                    else
                    {
                        if (File.Exists(filepath))
                        {
                            File.Delete(filepath);
                        }
                    }
                }
                else
                {
                    TestHelper.WriteLog("配置文件路径无效：" + filepath);
                }

                // Runs in every case, including a rejected path or an error reply, so the load
                // step always rebuilds the list from whatever file is now on disk.
                if (action != null)
                    action();
            }), 100000);
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, the folder gets a trailing separator, and the
        /// path must then start with it, ignoring case, and be longer than it. For example,
        /// "Config\..\x.xml" resolves outside the folder and gives false. The folder itself fails
        /// the length check, and any exception from path resolution also gives false.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(folder);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseFull += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 上传配置文件到服务端
        /// </summary>
        private void UploadConfigFile()
        {
            // When the file is missing, nothing is sent. The message uses the same name, byte
            // count and bytes layout that the download reply is read with. A failed reply is only
            // logged.
            string filepath = AppDomain.CurrentDomain.BaseDirectory + "Config\\C2000ServerConfig.xml";
            if (File.Exists(filepath))
            {
                // 利用System.IO.BinaryReader类将文件数据
                using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);
                    byte[] data = new byte[fs.Length];
                    br.Read(data, 0, data.Length);
                    br.Close();

                    LanraBexMessageBag messageBag = new LanraBexMessageBag(327681);
                    messageBag.MessageData.Add("C2000ServerConfig.xml");
                    messageBag.MessageData.Add(data.Length);
                    messageBag.MessageData.Add(data);
                    //发送文件
                    m_Communication.SendMessageBag(messageBag, new SendBagCallback((communicator, rndMsg, sndMsg) =>
                    {
                        if (rndMsg.Head.ErrorCode != ResponseResult.Success)
                        {
                            TestHelper.WriteLog("配置文件C2000ServerConfig.xml上传失败，原因：" + Services.GetText(rndMsg.Head.ErrorCode));
                        }
                    }), 100000);
                }
            }
        }
        #endregion
    }
}
