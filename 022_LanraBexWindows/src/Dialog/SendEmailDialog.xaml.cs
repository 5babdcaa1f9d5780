/*
 * Collects a sender address, password, SMTP server and port, and a semicolon-separated recipient
 * list for the file path handed to the constructor. Saved settings are read from EmailConfig.xml
 * under the configuration folder, and the previously used addresses fill the history list. Picking
 * rows in that list, or addresses from the person-picker dialog, keeps the recipient text box in
 * step, and selectEmailList remembers which addresses came from list selection. Passwords are
 * stored as Base64 of Windows DPAPI output for the current user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using WelneTro.Services;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// SendEmailDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SendEmailDialog : BasePopupDialog
    {
        #region 变量

        /// <summary>
        /// 要发送的文件完整路径
        /// </summary>
        private string FilePath = "";

        /// <summary>
        /// 当前选择的邮箱集合
        /// </summary>
        private List<EmailInfo> selectEmailList = new List<EmailInfo>();

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SendEmailDialog(string _filePath)
        {
            // InitializeComponent must run first because every later step reads or writes the XAML
            // controls.
            InitializeComponent();
            this.FilePath = _filePath;
            this.Header = MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.Title", this);
            // Init runs before GetConfig, so the column and selection handler are in place when
            // the saved history addresses are added to the list.
            this.Init();
            this.GetConfig();
        }

        #endregion

        #region 基本方法

        /// <summary>
        /// 初始化邮箱列表
        /// </summary>
        private void Init()
        {
            // Adds one column showing each row's DataItem.Email; the list is then used as a plain
            // address picker.
            this.lbEmailList.AddField("Email", "DataItem.Email", 60);
            // Hides the grid headers so the single column looks like a simple list.
            this.lbEmailList.m_uiDataGridView.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;
            this.lbEmailList.SelectedItemsChanged += lbEmailList_SelectedItemsChanged;
        }

        /// <summary>
        /// 当选中的项发生改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbEmailList_SelectedItemsChanged(object sender, System.EventArgs e)
        {
            // Rebuilds the current selection, then compares it with selectEmailList: rows newly
            // selected are appended to the text, and rows no longer selected are cut back out.
            List<EmailInfo> currSelectEmailList = new List<EmailInfo>();
            foreach (NameObjectItemViewModel item in this.lbEmailList.SelectedItems)
            {
                EmailInfo currEmailInfo = item.DataItem as EmailInfo;
                if (currEmailInfo != null)
                {
                    // Only newly selected addresses touch the text; one already tracked was added
                    // on an earlier change.
                    if (!this.selectEmailList.Contains(currEmailInfo))
                    {
                        // Skips appending when the address already appears, for example because it
                        // was typed or added from the person picker, yet still tracks it as
                        // selected.
                        if (!this.txtAddressee.Text.Contains(currEmailInfo.Email))
                        {
                            if (this.txtAddressee.Text.Length > 0)
                            {
                                if (this.txtAddressee.Text[this.txtAddressee.Text.Length - 1] != ';')
                                {
                                    this.txtAddressee.Text += ";";
                                }
                            }
                            this.txtAddressee.Text += currEmailInfo.Email + ";";
                        }
                        this.selectEmailList.Add(currEmailInfo);
                    }
                    if (!currSelectEmailList.Contains(currEmailInfo))
                    {
                        currSelectEmailList.Add(currEmailInfo);
                    }
                }
            }
            // Walks selectEmailList to drop addresses whose rows were deselected; list entries are
            // EmailInfo references, so Contains compares row objects.
            for (int i = 0; i < this.selectEmailList.Count; i++)
            {
                if (!currSelectEmailList.Contains(this.selectEmailList[i]))
                {
                    if (this.txtAddressee.Text.Contains(this.selectEmailList[i].Email))
                    {
                        // IndexOf returns the first occurrence of the address, which is the one
                        // removed.
                        int index = this.txtAddressee.Text.IndexOf(this.selectEmailList[i].Email);
                        if (index - 1 >= 0)
                        {
                            this.txtAddressee.Text = this.txtAddressee.Text.Remove(index - 1, this.selectEmailList[i].Email.Length + 1);
                        }
                        else
                        {
                            if (index + this.selectEmailList[i].Email.Length + 1 <= this.txtAddressee.Text.Length)
                            {
                                this.txtAddressee.Text = this.txtAddressee.Text.Remove(index, this.selectEmailList[i].Email.Length + 1);
                            }
                            else
                            {
                                // The address is the whole text with no separator after it, so
                                // only its own characters are removed.
                                this.txtAddressee.Text = this.txtAddressee.Text.Remove(index, this.selectEmailList[i].Email.Length);
                            }
                        }
                    }
                    // Decrementing i after RemoveAt makes the loop revisit the slot the next entry
                    // shifted into.
                    selectEmailList.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// 选择类似或已经设置过的邮件地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectPerson_Click(object sender, RoutedEventArgs e)
        {
            SelectEmailPersonDialog dialog = new SelectEmailPersonDialog();
            // Addresses picked here are appended to the text only and are not added to
            // selectEmailList, so later list deselection never removes them.
            dialog.ShowDialog((obj, args) =>
                {
                    // The text changes only when the picker closes with OK; any other result
                    // leaves the recipients unchanged.
                    if (dialog.DialogResult == LanraBex.Windows.DialogResult.OK)
                    {
                        foreach (EmailInfo item in dialog.CurrSelectEmailList)
                        {
                            if (!this.txtAddressee.Text.Contains(item.Email))
                            {
                                if (this.txtAddressee.Text.Length > 0)
                                {
                                    if (this.txtAddressee.Text[this.txtAddressee.Text.Length - 1] != ';')
                                    {
                                        this.txtAddressee.Text += ";";
                                    }
                                }
                                this.txtAddressee.Text += item.Email + ";";
                            }
                        }
                    }
                }, false, false);
        }

        /// <summary>
        /// 点击确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and the first failure shows its localized message and stops, so
            // only one problem is reported per click.
            if (this.txtSender.Text.Trim() == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.PlsInputSenderEmail", this));
                return;
            }
            // The trimmed sender must contain a match for the pattern in CheckEmail.
            if (!CheckEmail(this.txtSender.Text.Trim()))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.SenderEmailFormatError", this));
                return;
            }
            // The password is compared untrimmed, so a password of spaces passes this check.
            if (this.txtPassword.Password == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.PasswordError", this));
                return;
            }
            if (this.txtSmtp.Text.Trim() == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.SMTPServerError", this));
                return;
            }
            if (this.txtPort.Text.Trim() == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.SMTPPortError", this));
                return;
            }
            if (this.txtAddressee.Text.Trim() == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SendEmailDialog.ReceiveEmailError", this));
                return;
            }
        }

        /// <summary>
        /// 点击取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing with Cancel leaves the settings file untouched.
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        /// <summary>
        /// 检查邮箱地址正确性
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        private bool CheckEmail(string email)
        {
            string RegularExpression = @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            return Regex.IsMatch(email, RegularExpression);
        }

        /// <summary>
        /// 保存EMAIL设置
        /// </summary>
        private void SaveConfig(List<string> emailList)
        {
            // Uses the same path as GetConfig, so values written here are read back the next time
            // the dialog opens.
            string emailConfigPath = UiServices.Path.ConfigPath + "\\EmailConfig.xml";
            XmlDocument xDoc = new XmlDocument();
            // Starts from an empty root each time, so the save replaces the whole file rather than
            // merging with it.
            xDoc.LoadXml("<EmailConfig></EmailConfig>");
            XmlElement xRoot = xDoc.GetElementsByTagName("EmailConfig")[0] as XmlElement;
            try
            {
                XmlElement xEmail = xDoc.CreateElement("SenderEmail");
                xEmail.InnerText = this.txtSender.Text.Trim();
                xRoot.AppendChild(xEmail);

                xEmail = xDoc.CreateElement("SenderPassword");
                xEmail.InnerText = EncryptString(txtPassword.Password);
                xRoot.AppendChild(xEmail);

                xEmail = xDoc.CreateElement("SmtpServer");
                xEmail.InnerText = this.txtSmtp.Text.Trim();
                xRoot.AppendChild(xEmail);

                xEmail = xDoc.CreateElement("SmtpPort");
                xEmail.InnerText = this.txtPort.Text.Trim();
                xRoot.AppendChild(xEmail);

                xEmail = xDoc.CreateElement("HistoryEmail");
                string historyEmail = "";
                // History is stored as one semicolon-joined string: the addresses already in the
                // list first, then the new ones, each skipped if empty or already present as a
                // substring.
                foreach (EmailInfo item in this.lbEmailList.DataItems)
                {
                    if ((item.Email == "") || (historyEmail.Contains(item.Email)))
                    {
                        continue;
                    }
                    historyEmail += item.Email + ";";
                }
                foreach (var item in emailList)
                {
                    if (!historyEmail.Contains(item))
                    {
                        historyEmail += item + ";";
                    }
                }
                xEmail.InnerText = historyEmail;
                xRoot.AppendChild(xEmail);

                // Any failure while building or saving is swallowed, so the dialog carries on and
                // the previous file content may stay unchanged.
                xDoc.Save(emailConfigPath);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 获取EMAIL设置
        /// </summary>
        private void GetConfig()
        {
            string emailConfigPath = UiServices.Path.ConfigPath + "\\EmailConfig.xml";
            // With no settings file every field keeps its designer default.
            if (!File.Exists(emailConfigPath))
            {
                return;
            }
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(emailConfigPath);
                var xSender = xDoc.SelectSingleNode("EmailConfig/SenderEmail");
                if (xSender != null)
                {
                    this.txtSender.Text = xSender.InnerText.Trim();
                }
                xSender = xDoc.SelectSingleNode("EmailConfig/SenderPassword");
                if (xSender != null)
                {
                    // The stored value is turned back into plain text by DecodeString before it
                    // fills the password box.
                    this.txtPassword.Password = DecodeString(xSender.InnerText.Trim());
                }
                xSender = xDoc.SelectSingleNode("EmailConfig/SmtpServer");
                if (xSender != null)
                {
                    this.txtSmtp.Text = xSender.InnerText.Trim();
                }
                xSender = xDoc.SelectSingleNode("EmailConfig/SmtpPort");
                if (xSender != null)
                {
                    this.txtPort.Text = xSender.InnerText.Trim();
                }
                xSender = xDoc.SelectSingleNode("EmailConfig/HistoryEmail");
                if (xSender != null)
                {
                    // Returns early because the history element is read last, so nothing else is
                    // skipped.
                    if (xSender.InnerText.Trim() == "")
                    {
                        return;
                    }
                    string historyEmail = xSender.InnerText.Trim();
                    foreach (var item in historyEmail.Split(';'))
                    {
                        if (item.Trim() == "")
                        {
                            continue;
                        }
                        EmailInfo hisEmail = new EmailInfo();
                        hisEmail.Email = item.Trim();
                        this.lbEmailList.SetItem(hisEmail, false);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="decString"></param>
        /// <returns></returns>
        private static string EncryptString(string decString)
        {
            // Converts to UTF-16 bytes; DecodeString uses the same encoding, so the round trip
            // needs them to agree.
            byte[] originalByte = System.Text.Encoding.Unicode.GetBytes(decString);
            // CurrentUser scope means only the same Windows user account can unprotect the saved
            // password.
            byte[] protectedByte = ProtectedData.Protect(originalByte, null, DataProtectionScope.CurrentUser);
            decString = System.Convert.ToBase64String(protectedByte);
            return decString;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="decString"></param>
        /// <returns></returns>
        private static string DecodeString(string decString)
        {
            try
            {
                // Input that is not Base64 throws here, and the outer catch returns the input
                // string as it was.
                byte[] storedByte = System.Convert.FromBase64String(decString);
                byte[] originalByte;
                try
                {
                    originalByte = ProtectedData.Unprotect(storedByte, null, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException)
                {
                    // Bytes that DPAPI cannot unprotect are decoded as UTF-16 directly, so a
                    // Base64 value that was never protected still yields text.
                    originalByte = storedByte;
                }
                decString = System.Text.Encoding.Unicode.GetString(originalByte);
            }
            catch
            {
            }
            // Returns the decoded text on success, or the original argument when Base64 decoding
            // or UTF-16 decoding failed.
            return decString;
        }

        private void lbEmailList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
        #endregion

    }
}
