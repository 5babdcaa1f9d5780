/*
 * Reads a device's protocol-parameter information over UDP when the dialog opens and shows it in
 * read-only fields, then lets the user open a parameter download dialog for the same device. The
 * constructor only stores the model id, MAC and IP; the exchange runs once from the Loaded event
 * through InitData. InitData opens a device handle and a UDP connection handle, sends command
 * 0xFF07 and decodes the reply into the text boxes. The download button reuses the decoded
 * supported-version value, so it depends on what InitData managed to fill in.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WelneTro;
using WelneTro.DataSerialization;
using WelneTro.DumpHelper;
using WelneTro.Utility.MultiLanguage;
using LanraBex.DeviceAPI;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// ConverterDeviceDownloadDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ConverterDeviceDownloadDialog : BasePopupDialog
    {
        /// <summary>
        /// Model id, MAC and IP come from the constructor and are used twice: by InitData for the
        /// query, and passed unchanged to DownloadParamDialog.
        /// </summary>
        private int m_ModelId = 0;

        private string m_MAC = "";

        private string m_IP = "";

        public ConverterDeviceDownloadDialog(int modelId, string mac, string ip)
        {
            InitializeComponent();
            this.Width = 450;
            this.Height = 400;
            this.Header = MultiLanguageHelper.GetMultiLanguage("ConverterDeviceDownloadDialog.Title", this);
            m_ModelId = modelId;
            m_MAC = mac;
            m_IP = ip;
            // The query runs from Loaded rather than from the constructor. The handler
            // unsubscribes itself, so a later Loaded does not repeat the network exchange.
            this.Loaded += new RoutedEventHandler(ConverterDeviceDownloadDialog_Loaded);
        }

        void ConverterDeviceDownloadDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ConverterDeviceDownloadDialog_Loaded);

            InitData();
        }

        private void InitData()
        {
            try
            {
                // A valid device handle is required before the UDP connection is opened. On the
                // normal paths below, every handle that was created is closed again.
                IntPtr netDev = KonNaDAPI.CreateNetworkDeviceW(m_ModelId, IntPtr.Zero, m_MAC);
                if (KonNaDAPI.KanNaDHandleIsTrue(netDev))
                {
                    IntPtr udpConn = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, m_IP, 0);
                    if (KonNaDAPI.KanNaDHandleIsTrue(udpConn))
                    {
                        byte[] sendBuf = null;
                        byte[] recvBuf = new byte[100];
                        int recvLen = 100;
                        TestHelper.OutputMsg("开始发送0xff07命令", true);
                        // Sends 0xFF07 with no payload and expects reply 0xFF08 in the 100-byte
                        // buffer; recvLen starts as the buffer capacity and is passed by ref. Any
                        // nonzero return is a failure, and then no field is filled.
                        int ret = KonNaDAPI.DoC2000ProtocolFunction(udpConn, netDev, 0xFF07, sendBuf, 0, 0xFF08, recvBuf, ref recvLen, 2000);
                        if (ret == 0)
                        {
                            TestHelper.OutputMsg("开始发送0xff07成功", true);
                            // All fields are read in sequence through one shared index, so the
                            // reads must keep the reply's field order: supported version,
                            // existence flag, then the optional parameter block.
                            int index = 0;
                            txtDeviceSupportVersion.Text = BaseParseUtility.ReadInt32(recvBuf, ref index).ToString();
                            // Any nonzero flag counts as true. When the flag is zero, the rest of
                            // the reply is not read and those boxes keep their existing text.
                            cbIsExistsParam.IsChecked = Convert.ToBoolean(BaseParseUtility.ReadInt32(recvBuf, ref index));
                            if (cbIsExistsParam.IsChecked.Value)
                            {
                                txtProtocolParamID.Text = Encoding.GetEncoding("GB2312").GetString(BaseParseUtility.ReadByteArray(recvBuf, ref index, 16));
                                txtProtocolParseVersion.Text = BaseParseUtility.ReadInt32(recvBuf, ref index).ToString();
                                byte[] versionNum = BaseParseUtility.ReadByteArray(recvBuf, ref index, 4);
                                txtProtocolBusinessVersion.Text = String.Format("{0}.{1}.{2}.{3}", versionNum[0], versionNum[1], versionNum[2], versionNum[3]);
                                txtTotalProtocolLength.Text = BaseParseUtility.ReadInt32(recvBuf, ref index).ToString();
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg("发送0xff07命令失败，错误码：" + ret.ToString(), true);
                        }
                        KonNaDAPI.CloseKndHandle(udpConn);
                        KonNaDAPI.CloseKndHandle(netDev);
                    }
                    else
                    {
                        KonNaDAPI.CloseKndHandle(netDev);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("读取协议配置参数信息出错，原因：" + ex.Message, true);
            }
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            int deviceParseVersion = 0;
            // Falls back to 0 when the box is empty or non-numeric, for example when InitData
            // failed and never wrote to it.
            if (!int.TryParse(txtDeviceSupportVersion.Text.Trim(), out deviceParseVersion))
            {
                deviceParseVersion = 0;
            }
            DownloadParamDialog downParamDialog = new DownloadParamDialog(m_ModelId, m_MAC, deviceParseVersion, m_IP);
            downParamDialog.ShowDialog(null, false, false);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
    }
}
