/*
 * Popup dialog for adding or editing a server entry whose name, IP and port are held in dependency
 * properties. The parameterless constructor sets the add title and keeps the default values. The
 * three-argument constructor sets the update title and preloads the values. OK checks that the
 * three inputs are filled before setting the result to OK, and Cancel sets the result to Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Controls.Editor;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// EditServerInfoDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditServerInfoDialog : BasePopupDialog
    {
        /// <summary>
        /// Set to true only by the editing constructor.
        /// </summary>
        private bool m_IsEdit = false;

        public EditServerInfoDialog()
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("EditServerInfoDialog.AddTitle", this);
        }

        /// <summary>
        /// Editing form: the update title is set, then the passed name, IP and port replace the
        /// defaults.
        /// </summary>
        public EditServerInfoDialog(string serverName, string serverIP, int port)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("EditServerInfoDialog.UpdateTitle", this);
            this.ServerName = serverName;
            this.ServerIP = serverIP;
            this.Port = port;
            m_IsEdit = true;
        }

        #region ServerName
        /// <summary>
        /// ServerName依赖属性
        /// </summary>
        public static readonly DependencyProperty ServerNameProperty
            = DependencyProperty.Register("ServerName", typeof(string), typeof(EditServerInfoDialog),
                new UIPropertyMetadata(""));

        /// <summary>
        /// ServerName属性 
        /// </summary>
        public string ServerName
        {
            get { return (string)GetValue(ServerNameProperty); }
            set { SetValue(ServerNameProperty, value); }
        }
        #endregion ServerName

        #region ServerIP属性
        /// <summary>
        /// ServerIP依赖属性
        /// </summary>
        public static readonly DependencyProperty ServerIPProperty
            = DependencyProperty.Register("ServerIP", typeof(string), typeof(EditServerInfoDialog),
                new UIPropertyMetadata(""));

        /// <summary>
        /// ServerIP属性 
        /// </summary>
        public string ServerIP
        {
            get { return (string)GetValue(ServerIPProperty); }
            set { SetValue(ServerIPProperty, value); }
        }
        #endregion ServerIP属性


        #region PortProperty属性
        /// <summary>
        /// Port依赖属性
        /// </summary>
        public static readonly DependencyProperty PortProperty
            = DependencyProperty.Register("Port", typeof(int), typeof(EditServerInfoDialog),
                new UIPropertyMetadata((int)9786 ));

        /// <summary>
        /// PortProperty属性 
        /// </summary>
        public int Port
        {
            // Returns 9786 unless a value has been set.
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }
        #endregion PortProperty属性

        /// <summary>
        /// Checks name, IP and then port text in that order, stopping at the first empty one with a
        /// message and leaving the result unset.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.ServerName))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("EditServerInfoDialog.PlsInputServerName", this), null);
                return;
            }

            if (string.IsNullOrEmpty(this.ServerIP))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("EditServerInfoDialog.PlsInputIP", this), null);
                return;
            }

            // The port is checked through the input's text rather than the Port property, so an
            // empty field is caught even though Port is an int.
            if (string.IsNullOrEmpty(this.txtPort.Value))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("EditServerInfoDialog.PlsInputPort", this), null);
                return;
            }

            // Reached only when all three inputs are non-empty; the format of the IP and port is
            // not checked here.
            this.DialogResult = DialogResult.OK;
        }

        private void btnCnacel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
