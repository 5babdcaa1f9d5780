/*
 * A WPF settings dialog that keeps application-wide options in static fields and persists them in
 * Config\SystemConfig.xml under the application base directory. The static constructor loads the
 * file once, before the class is first used, and the instance constructor copies those statics
 * into the checkboxes and text boxes. On OK, the input is validated and the whole file is
 * rewritten from the controls. The statics are updated only after that write succeeds. A separate
 * static reader takes the welcome flag from a different file, ShowConfig.xml.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Controls.Editor;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 系统设置窗体
    /// </summary>
    public partial class SystemSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// Defaults used when the config file, or one of its elements, is absent or LoadConfig
        /// stops early.
        /// </summary>
        public static bool s_IsShowTip = true;
        public static int s_BackupFrequency = 1;
        public static int s_ReservesDay = 5;
        public static bool s_IsShowWelcomeDialog = true;
        public static bool s_IsShowHelp = false;
        public static bool s_IsOpenRemoteSetting = true;
        public static bool s_IsShowMenuToolTip = true;
        /// <summary>
        /// Taken by SaveConfig around building and writing the XML, so writers that hold it do not
        /// interleave delete and save.
        /// </summary>
        public static readonly object s_SystemSettingConfigLock = new object();
        /// <summary>
        /// Stored as "yyyy-MM-dd HH:mm:ss", so MinValue is written as "0001-01-01 00:00:00" and
        /// parses back to MinValue on load.
        /// </summary>
        public static DateTime s_LastBackupTime = DateTime.MinValue;

        /// <summary>
        /// The help checkbox reads and writes this copy; on OK only it is updated, so s_IsShowHelp
        /// keeps the value LoadConfig read.
        /// </summary>
        private static bool s_TempIsShowHelp = false;

        public SystemSettingDialog()
        {
            InitializeComponent();
            cbCloseTabTip.IsChecked = s_IsShowTip;
            cbIsShowWelcomeDialog.IsChecked = s_IsShowWelcomeDialog;
            // cbIsBackup is not set here.
            cbIsShowHelp.IsChecked = s_TempIsShowHelp;
            cbIsOpenRemoteSetting.IsChecked = s_IsOpenRemoteSetting;
            cbIsShowMenuToolTip.IsChecked = s_IsShowMenuToolTip;
            txtBackupFrequency.Value = s_BackupFrequency.ToString();
            txtReservesDay.Value = s_ReservesDay.ToString();
            this.Header = MultiLanguageHelper.GetMultiLanguage("SystemSettingDialog.Header", this);
        }

        static SystemSettingDialog()
        {
            // Runs once per application domain, so edits made to the file afterwards are not
            // picked up by this class.
            LoadConfig();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            int backupFrequency;
            // Backup frequency only has to parse as an int; zero or negative numbers pass this
            // check.
            if (!int.TryParse(txtBackupFrequency.Value, out backupFrequency))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SystemSettingDialog.PlsInputBackupFrequency", this));
                return;
            }

            if (string.IsNullOrEmpty(txtReservesDay.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SystemSettingDialog.PlsInputBackupKeepCount", this));
                return;
            }

            // Only the keep-days value is range-checked here. Non-numeric text shows the same
            // message as an out-of-range value.
            int reservesDay;
            if (!int.TryParse(txtReservesDay.Value, out reservesDay) || reservesDay < 1)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SystemSettingDialog.BackupKeepCountError", this));
                return;
            }

            // Setting MinValue before saving means the reset time is written to the file by
            // SaveConfig. It stays reset in memory even if the save then fails.
            if (cbIsBackup.IsChecked == true)
            {
                s_LastBackupTime = DateTime.MinValue;
            }

            // SaveConfig reads the controls directly. If it fails, every static except
            // s_LastBackupTime keeps its old value and the dialog stays open.
            if (this.SaveConfig())
            {
                s_IsShowTip = (bool)cbCloseTabTip.IsChecked;
                s_IsShowWelcomeDialog = (bool)cbIsShowWelcomeDialog.IsChecked;
                s_IsOpenRemoteSetting = (bool)cbIsOpenRemoteSetting.IsChecked;
                s_IsShowMenuToolTip = (bool)cbIsShowMenuToolTip.IsChecked;
                s_TempIsShowHelp = (bool)cbIsShowHelp.IsChecked;

                // Both strings already passed int.TryParse above, so these conversions match the
                // parsed values.
                s_BackupFrequency = Convert.ToInt32(txtBackupFrequency.Value);
                s_ReservesDay = Convert.ToInt32(txtReservesDay.Value);

                this.DialogResult = DialogResult.OK;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Builds a fresh &lt;Config&gt; document from the current control values rather than from
        /// the statics. Any exception shows the localized failure text followed by the exception
        /// message, and returns false.
        /// </summary>
        private bool SaveConfig()
        {
            try
            {
                lock (s_SystemSettingConfigLock)
                {
                    XDocument doc = new XDocument();
                    // Element order here has no effect on loading, because LoadConfig looks up
                    // each element by name.
                    doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                    XElement configEl = new XElement("Config");
                    doc.Add(configEl);

                    // This passes the nullable IsChecked directly, while the later flags use
                    // .Value.
                    XElement node = new XElement("IsShowTip", cbCloseTabTip.IsChecked);
                    configEl.Add(node);

                    node = new XElement("BackupFrequency", txtBackupFrequency.Value);
                    configEl.Add(node);

                    node = new XElement("ReservesDay", txtReservesDay.Value);
                    configEl.Add(node);

                    node = new XElement("LastBackupTime", s_LastBackupTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    configEl.Add(node);

                    node = new XElement("IsShowWelcome", cbIsShowWelcomeDialog.IsChecked.Value);
                    configEl.Add(node);

                    node = new XElement("IsShowHelp", cbIsShowHelp.IsChecked.Value);
                    configEl.Add(node);

                    node = new XElement("IsOpenRemoteSetting", cbIsOpenRemoteSetting.IsChecked.Value);
                    configEl.Add(node);

                    node = new XElement("IsShowMenuToolTip", cbIsShowMenuToolTip.IsChecked.Value);
                    configEl.Add(node);

                    string filePath = AppDomain.CurrentDomain.BaseDirectory + @"Config\SystemConfig.xml";

                    // Attributes are reset to Normal first so that a read-only file can still be
                    // deleted before the new document is saved in its place.
                    if (File.Exists(filePath))
                    {
                        File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
                        File.Delete(filePath);
                    }

                    doc.Save(filePath);

                    return true;
                }
            }
            catch (Exception ex)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SystemSettingDialog.SaveFail", this) + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each element is optional, and a missing one leaves its static at the current value. Any
        /// exception, such as a missing file, malformed XML or a value that will not convert, is
        /// swallowed. Fields read before the failure keep their new values, and later ones keep
        /// their defaults.
        /// </summary>
        private static void LoadConfig()
        {
            try
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory + @"Config\SystemConfig.xml";

                if (File.Exists(filePath))
                {
                    XElement orclEl = XElement.Load(filePath);
                    XElement node = orclEl.Element("IsShowTip");
                    if (node != null)
                    {
                        s_IsShowTip = Convert.ToBoolean(node.Value);
                    }

                    node = orclEl.Element("BackupFrequency");
                    if (node != null)
                    {
                        s_BackupFrequency = Convert.ToInt32(node.Value);
                    }

                    node = orclEl.Element("ReservesDay");
                    if (node != null)
                    {
                        // No range check is applied on load, so a ReservesDay of 0 written by hand
                        // is kept as 0.
                        s_ReservesDay = Convert.ToInt32(node.Value);
                    }

                    node = orclEl.Element("LastBackupTime");
                    if (node != null)
                    {
                        s_LastBackupTime = Convert.ToDateTime(node.Value);
                    }

                    node = orclEl.Element("IsShowWelcome");
                    if (node != null)
                    {
                        s_IsShowWelcomeDialog = Convert.ToBoolean(node.Value);
                    }

                    node = orclEl.Element("IsShowHelp");
                    if (node != null)
                    {
                        s_IsShowHelp = Convert.ToBoolean(node.Value);
                        // Both help fields start equal, so the dialog first shows the saved help
                        // setting.
                        s_TempIsShowHelp = s_IsShowHelp;
                    }

                    node = orclEl.Element("IsOpenRemoteSetting");
                    if (node != null)
                    {
                        s_IsOpenRemoteSetting = Convert.ToBoolean(node.Value);
                    }

                    node = orclEl.Element("IsShowMenuToolTip");
                    if (node != null)
                    {
                        s_IsShowMenuToolTip = Convert.ToBoolean(node.Value);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads ShowConfig.xml, not SystemConfig.xml, and does not use s_IsShowWelcomeDialog. The
        /// result is true unless the element exists and bool.TryParse succeeds. For example,
        /// "False" gives false, while "no", an empty value or a load error gives true.
        /// </summary>
        public static bool GetShowWelcomeConfig()
        {
            bool isShowWelcome = true;
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\ShowConfig.xml");

            if (File.Exists(filePath))
            {
                try
                {
                    XElement orclEl = XElement.Load(filePath);
                    if (orclEl != null && orclEl.Element("IsShowWelcome") != null && !string.IsNullOrEmpty(orclEl.Element("IsShowWelcome").Value))
                    {
                        bool result = true;
                        if (bool.TryParse(orclEl.Element("IsShowWelcome").Value, out result))
                        {
                            isShowWelcome = result;
                        }
                    }
                }
                catch
                {
                }
            }

            return isShowWelcome;
        }
    }
}
