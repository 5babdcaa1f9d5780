/*
 * Modal help dialog whose text area txtAbout is refilled with localized text each time one of its
 * radio buttons is checked. The constructor fixes the size and header and hooks Loaded once, so
 * the About text appears when the dialog first loads. The contact page builds one paragraph per
 * item plus a hyperlink whose navigation hands the URL to the shell, and the button handler sets
 * DialogResult to Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace Tool.Framework
{
    /// <summary>
    /// 模态的帮助窗体
    /// </summary>
    public partial class HelpDialog : BasePopupDialog
    {
        #region 属性
        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }
        /// <summary>
        /// Holds the last text placed into txtAbout by the About and history handlers; the contact
        /// page does not update it.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText", typeof(string), typeof(HelpDialog), new UIPropertyMetadata(""));


        public BitmapImage CSImage
        {
            get { return (BitmapImage)GetValue(CSImageProperty); }
            set { SetValue(CSImageProperty, value); }
        }
        public static readonly DependencyProperty CSImageProperty =
            DependencyProperty.Register("CSImage", typeof(BitmapImage), typeof(HelpDialog), new UIPropertyMetadata(null));

        public BitmapImage TagImage
        {
            get { return (BitmapImage)GetValue(TagImageProperty); }
            set { SetValue(TagImageProperty, value); }
        }
        public static readonly DependencyProperty TagImageProperty =
       DependencyProperty.Register("TagImage", typeof(BitmapImage), typeof(HelpDialog), new UIPropertyMetadata(null)); 
        #endregion 属性

        public HelpDialog()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            this.Width = 850;
            this.Height = 650;
            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.Help");
            Loaded += HelpDialog_Loaded;
        }

        void HelpDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the About text is filled only on the first Loaded even if the
            // dialog is loaded again.
            Loaded -= HelpDialog_Loaded;
            // The handler ignores its arguments, so null sender and args are harmless.
            rbAbout_Checked(null, null);
        }

        private void rbAbout_Checked(object sender, RoutedEventArgs e)
        {
            HelpText = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.KNDDesc", this);
            // Checks txtAbout for null before use, which the history and contact handlers do not
            // do.
            if (txtAbout != null)
            {
                txtAbout.Clear();
                txtAbout.AppendText(HelpText);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HelpText = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.BrandHisDesc", this);
            txtAbout.Clear();
            txtAbout.AppendText(HelpText);
        }

        /// <summary>
        /// 切换到联系我们页面显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbConnect_Checked(object sender, RoutedEventArgs e)
        {
            // Clears the text area, then appends one paragraph per contact item in order: name,
            // address, e-mail, phone and website.
            txtAbout.Clear();
            System.Windows.Documents.Paragraph p1 = new System.Windows.Documents.Paragraph();//公司
            p1.Inlines.Add(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.Company",this));
            txtAbout.Document.Blocks.Add(p1);

            p1 = new System.Windows.Documents.Paragraph();//公司地址
            p1.Inlines.Add(new Run(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.CompanyAddress", this)) { BaselineAlignment = BaselineAlignment.Center  });
            txtAbout.Document.Blocks.Add(p1);

            p1 = new System.Windows.Documents.Paragraph();//E-Mail
            p1.Inlines.Add(new Run(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.Email", this)) { BaselineAlignment = BaselineAlignment.Center });
            txtAbout.Document.Blocks.Add(p1);

            p1 = new System.Windows.Documents.Paragraph();//Tel
            p1.Inlines.Add(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.ContactPhone", this));
            txtAbout.Document.Blocks.Add(p1);

            p1 = new System.Windows.Documents.Paragraph();//网址
            p1.Inlines.Add(new Run(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.OfficeWebSite", this)) { BaselineAlignment = BaselineAlignment.Center });
            Hyperlink link = new Hyperlink();
            link.Inlines.Add(MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.WebSiteName", this));
            // An empty or malformed URL text makes the Uri constructor throw; the exception is
            // swallowed, and the link keeps its text but has no NavigateUri.
            try
            {
                string url = MultiLanguageHelper.GetMultiLanguage("TransceiverSettingAndRecordConrol.WebSiteURL", this);
                link.NavigateUri = new Uri(url);
            }
            catch (Exception)
            {
            }
            link.RequestNavigate += new RequestNavigateEventHandler(link_RequestNavigate);
            link.BaselineAlignment = BaselineAlignment.Center;
            p1.Inlines.Add(link);
            txtAbout.Document.Blocks.Add(p1);
        }

        void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the absolute URI to the shell, which opens it with the system's default
            // handler.
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }

        private void TabRadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
