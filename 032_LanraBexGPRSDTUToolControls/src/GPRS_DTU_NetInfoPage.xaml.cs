/*
 * A wizard page that edits the primary and spare server address, the ports and the DNS entries
 * held in a BaseGPRS_DTU_Info's NetworkPara. EnterPage copies NetworkPara into dependency
 * properties that the page's controls bind to, and ExitPage validates those properties before
 * writing them back into the same NetworkPara. Both methods skip the copy and return true when the
 * passed object is null, is not a BaseGPRS_DTU_Info or has no NetworkPara. Only a failed check in
 * ExitPage returns false, and it shows a localized message first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using LanraBex.Windows;
using WelneTro;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// 基础网络设置信息页
    /// </summary>
    public partial class GPRS_DTU_NetInfoPage : UserControl, IWizardContent
    {
        #region 定义
        public static readonly DependencyProperty IPAddrProperty = DependencyProperty.Register("IPAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage),
            new UIPropertyMetadata(""));

        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(GPRS_DTU_NetInfoPage),
            new UIPropertyMetadata(0));

        public static readonly DependencyProperty SpareIPAddrProperty = DependencyProperty.Register("SpareIPAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage),
            new UIPropertyMetadata(""));

        public static readonly DependencyProperty SparePortProperty = DependencyProperty.Register("SparePort", typeof(int), typeof(GPRS_DTU_NetInfoPage),
            new UIPropertyMetadata(0));

        public static readonly DependencyProperty DNSAddrProperty = DependencyProperty.Register("DNSAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage),
            new UIPropertyMetadata("8.8.8.8"));

        public static readonly DependencyProperty SpareDNSAddrProperty = DependencyProperty.Register("SpareDNSAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage),
            new UIPropertyMetadata(""));

        public string IPAddr
        {
            get { return (string)this.GetValue(IPAddrProperty); }
            set { this.SetValue(IPAddrProperty, value); }
        }
        public int Port
        {
            get { return (int)this.GetValue(PortProperty); }
            set { this.SetValue(PortProperty, value); }
        }

        public string SpareIPAddr
        {
            get { return (string)this.GetValue(SpareIPAddrProperty); }
            set { this.SetValue(SpareIPAddrProperty, value); }
        }
        public int SparePort
        {
            get { return (int)this.GetValue(SparePortProperty); }
            set { this.SetValue(SparePortProperty, value); }
        }

        public string DNSAddr
        {
            get { return (string)this.GetValue(DNSAddrProperty); }
            set { this.SetValue(DNSAddrProperty, value); }
        }

        public string SpareDNSAddr
        {
            get { return (string)this.GetValue(SpareDNSAddrProperty); }
            set { this.SetValue(SpareDNSAddrProperty, value); }
        }

        /// <summary>
        /// The title is looked up once per instance at construction, keyed by this page type, and
        /// the setter can replace it afterwards.
        /// </summary>
        private string m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.Title", typeof(GPRS_DTU_NetInfoPage));
        public string WizardContentTitle
        {
            get
            {
                return m_WizardContentTitle;
            }
            set
            {
                m_WizardContentTitle = value;
            }
        }
        #endregion

        public GPRS_DTU_NetInfoPage()
        {
            InitializeComponent();
        }

        #region IWizardContent 成员
        /// <summary>
        /// Always returns true, so entering the page is never refused; an initiator of the wrong
        /// type simply leaves the current property values in place.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                BaseGPRS_DTU_Info gprsDTUInfo = initiator as BaseGPRS_DTU_Info;
                if (gprsDTUInfo != null && gprsDTUInfo.NetworkPara != null)
                {
                    this.IPAddr = gprsDTUInfo.NetworkPara.ServerIP;
                    this.Port = gprsDTUInfo.NetworkPara.ServerPort;

                    this.SpareIPAddr = gprsDTUInfo.NetworkPara.SpareServerIP;
                    this.SparePort = gprsDTUInfo.NetworkPara.SpareServerPort;

                    this.DNSAddr = gprsDTUInfo.NetworkPara.DNS;
                    this.SpareDNSAddr = gprsDTUInfo.NetworkPara.SpareDNS;
                }
            }

            return true;
        }
        /// <summary>
        /// Every check runs before any field is written, so a rejected exit leaves the caller's
        /// NetworkPara unchanged.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (dataAccepter != null)
            {
                BaseGPRS_DTU_Info gprsDTUInfo = dataAccepter as BaseGPRS_DTU_Info;
                if (gprsDTUInfo != null && gprsDTUInfo.NetworkPara != null)
                {
                    //检查IP地址
                    if (string.IsNullOrWhiteSpace(this.IPAddr))
                    {
                        // Only emptiness is checked, so any non-blank text, including a malformed
                        // address, passes and is stored exactly as typed.
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.IPAddressError", this));
                        return false;
                    }

                    //检查端口号
                    if (this.Port < 1 || this.Port > 65535)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.PortError", this));
                        return false;
                    }

                    // A spare port of 0 is accepted as is; any other value must lie in 1–65535, so
                    // -1 or 70000 is rejected. The spare IP and both DNS fields are not checked.
                    if (this.SparePort != 0 && (this.SparePort < 1 || this.SparePort > 65535))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.SparePortError", this));
                        return false;
                    }

                    // Writes go straight into the NetworkPara of the object passed in, which
                    // changes that object in place.
                    gprsDTUInfo.NetworkPara.ServerIP = this.IPAddr;
                    gprsDTUInfo.NetworkPara.ServerPort = this.Port;

                    gprsDTUInfo.NetworkPara.SpareServerIP = this.SpareIPAddr;
                    gprsDTUInfo.NetworkPara.SpareServerPort = this.SparePort;

                    gprsDTUInfo.NetworkPara.DNS = this.DNSAddr;
                    gprsDTUInfo.NetworkPara.SpareDNS = this.SpareDNSAddr;
                }
            }

            return true;
        }
        #endregion
    }
}
