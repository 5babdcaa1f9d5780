using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using LanraBex.Message;
using LanraBex.MessageID;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 恢复配置：从 BackupManager 备份的目录(Config\Backup\服务器名称\日期)中选择一份，
    /// 把其中的服务器配置文件逐个上传到服务器，再通知服务器重新加载；客户端的 data.xml 复制回程序目录
    /// </summary>
    public partial class RecoveryConfigDialog : BasePopupDialog
    {
        private LanraBexServerTcpCommunication m_Communication;

        public RecoveryConfigDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();

            Header = MultiLanguageHelper.GetMultiLanguage("RecoveryConfigDialog.Header", this);
            m_Communication = communication;
            LoadBackupList();
        }

        /// <summary>
        /// 备份目录按日期命名(yyyy-MM-dd)，最新的排在最前面
        /// </summary>
        private void LoadBackupList()
        {
            List<string> backupList = new List<string>();
            if (m_Communication != null && m_Communication.ServerInfo != null)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "Config\\Backup\\" + m_Communication.ServerInfo.ServerName;
                if (Directory.Exists(path))
                {
                    foreach (string dir in Directory.GetDirectories(path))
                    {
                        backupList.Add(Path.GetFileName(dir));
                    }
                }
            }
            backupList.Sort();
            backupList.Reverse();
            cmbBackup.ItemsSource = backupList;
            if (backupList.Count > 0)
            {
                cmbBackup.SelectedIndex = 0;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_Communication == null)
            {
                return;
            }
            if (cmbBackup.SelectedItem == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryConfigDialog.PlsSelectBackup", this));
                return;
            }

            string path = AppDomain.CurrentDomain.BaseDirectory + "Config\\Backup\\" + m_Communication.ServerInfo.ServerName + "\\" + cmbBackup.SelectedItem.ToString();
            List<string> fileList = new List<string>();
            foreach (string file in Directory.GetFiles(path))
            {
                //data.xml 是客户端的配置文件，不上传
                if (Path.GetFileName(file) != "data.xml")
                {
                    fileList.Add(file);
                }
            }

            // 上传期间不能重复点击，失败后恢复
            this.btnOK.IsEnabled = false;
            UploadConfigFile(fileList, result =>
            {
                if (result == ResponseResult.Success)
                {
                    //重新加载配置文件
                    LanraBexMessageBag reloadBag = new LanraBexMessageBag(LanraBexMsgID.ReloadConfigFile);
                    m_Communication.SendMessageBag(reloadBag, (comm, rndMsg, sndMsg) =>
                    {
                        if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                        {
                            string dataFile = path + "\\data.xml";
                            if (File.Exists(dataFile))
                            {
                                File.Copy(dataFile, AppDomain.CurrentDomain.BaseDirectory + "data.xml", true);
                            }
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryConfigDialog.RecoverySuccess", this), dialogResult =>
                            {
                                this.DialogResult = DialogResult.OK;
                            });
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryConfigDialog.RecoveryFailReason", this) + Services.GetText(rndMsg.Head.ErrorCode));
                            this.btnOK.IsEnabled = true;
                        }
                    }, 100000);
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryConfigDialog.RecoveryFailReason", this) + Services.GetText(result));
                    this.btnOK.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// 逐个上传文件(文件名、长度、内容)，一个成功后再上传下一个；全部成功或第一个失败时回调
        /// </summary>
        private void UploadConfigFile(List<string> fileList, Action<ResponseResult> action)
        {
            if (fileList.Count == 0)
            {
                action(ResponseResult.Success);
                return;
            }

            byte[] content = File.ReadAllBytes(fileList[0]);
            LanraBexMessageBag uploadBag = new LanraBexMessageBag(LanraBexMsgID.UploadConfigFile);
            uploadBag.MessageData.Add(Path.GetFileName(fileList[0]));
            uploadBag.MessageData.Add(content.Length);
            uploadBag.MessageData.Add(content);
            m_Communication.SendMessageBag(uploadBag, (comm, rndMsg, sndMsg) =>
            {
                if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                {
                    fileList.RemoveAt(0);
                    UploadConfigFile(fileList, action);
                }
                else
                {
                    action(rndMsg.Head.ErrorCode);
                }
            }, 100000);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
