/*
 * A wizard page that shows and edits the main and spare server addresses, ports and DNS servers of
 * a GPRS DTU device. EnterPage copies values out of a BaseGPRS_DTU_Info's NetworkPara into the
 * page's dependency properties. ExitPage validates them and writes them back into the same kind of
 * object. Both methods do nothing when the passed object is not that type or has no NetworkPara.
 * Only ExitPage can return false, and it does so when validation fails.
 */
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public partial class GPRS_DTU_NetInfoPage : UserControl, IWizardContent
    {
        public static readonly DependencyProperty IPAddrProperty = DependencyProperty.Register("IPAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage), new UIPropertyMetadata(""));
        public string IPAddr
        {
            get { return (string)GetValue(IPAddrProperty); }
            set { SetValue(IPAddrProperty, value); }
        }

        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(GPRS_DTU_NetInfoPage), new UIPropertyMetadata(0));
        public int Port
        {
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        public static readonly DependencyProperty SpareIPAddrProperty = DependencyProperty.Register("SpareIPAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage), new UIPropertyMetadata(""));
        public string SpareIPAddr
        {
            get { return (string)GetValue(SpareIPAddrProperty); }
            set { SetValue(SpareIPAddrProperty, value); }
        }

        public static readonly DependencyProperty SparePortProperty = DependencyProperty.Register("SparePort", typeof(int), typeof(GPRS_DTU_NetInfoPage), new UIPropertyMetadata(0));
        public int SparePort
        {
            get { return (int)GetValue(SparePortProperty); }
            set { SetValue(SparePortProperty, value); }
        }

        /// <summary>
        /// The primary DNS defaults to 8.8.8.8. It keeps that value when EnterPage receives no
        /// usable NetworkPara to copy from.
        /// </summary>
        public static readonly DependencyProperty DNSAddrProperty = DependencyProperty.Register("DNSAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage), new UIPropertyMetadata("8.8.8.8"));
        public string DNSAddr
        {
            get { return (string)GetValue(DNSAddrProperty); }
            set { SetValue(DNSAddrProperty, value); }
        }

        public static readonly DependencyProperty SpareDNSAddrProperty = DependencyProperty.Register("SpareDNSAddr", typeof(string), typeof(GPRS_DTU_NetInfoPage), new UIPropertyMetadata(""));
        public string SpareDNSAddr
        {
            get { return (string)GetValue(SpareDNSAddrProperty); }
            set { SetValue(SpareDNSAddrProperty, value); }
        }

        public GPRS_DTU_NetInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The title is looked up in the localized resources once, when the page is constructed.
        /// The setter replaces it with any given text.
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

        /// <summary>
        /// Always returns true. A null initiator, an object of another type or a null NetworkPara
        /// leaves every property at its current value.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (null != initiator)
            {
                BaseGPRS_DTU_Info info = initiator as BaseGPRS_DTU_Info;
                if (null != info && null != info.NetworkPara)
                {
                    IPAddr = info.NetworkPara.ServerIP;
                    Port = info.NetworkPara.ServerPort;
                    SpareIPAddr = info.NetworkPara.SpareServerIP;
                    SparePort = info.NetworkPara.SpareServerPort;
                    DNSAddr = info.NetworkPara.DNS;
                    SpareDNSAddr = info.NetworkPara.SpareDNS;
                }
            }

            return true;
        }

        /// <summary>
        /// Validation and write-back happen only for a BaseGPRS_DTU_Info with a NetworkPara. Any
        /// other input returns true with no checks at all.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (null != dataAccepter)
            {
                BaseGPRS_DTU_Info info = dataAccepter as BaseGPRS_DTU_Info;
                if (null != info && null != info.NetworkPara)
                {
                    // Only an empty or whitespace address is rejected. The address format is not
                    // checked here.
                    if (string.IsNullOrWhiteSpace(IPAddr))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.IPAddressError", this), null);
                        return false;
                    }

                    // The main port must be between 1 and 65535.
                    if (Port <= 0 || Port > 65535)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.PortError", this), null);
                        return false;
                    }

                    // Unlike the main port, 0 is accepted here, so a spare port left at its
                    // default of 0 passes.
                    if (SparePort < 0 || SparePort > 65535)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.SparePortError", this), null);
                        return false;
                    }

                    // Values are written only after all three checks pass, so a failed check
                    // leaves NetworkPara untouched. The spare address and both DNS fields are
                    // copied without any checks.
                    info.NetworkPara.ServerIP = IPAddr;
                    info.NetworkPara.ServerPort = Port;
                    info.NetworkPara.SpareServerIP = SpareIPAddr;
                    info.NetworkPara.SpareServerPort = SparePort;
                    info.NetworkPara.DNS = DNSAddr;
                    info.NetworkPara.SpareDNS = SpareDNSAddr;
                }
            }
            return true;
        }
    }
}
