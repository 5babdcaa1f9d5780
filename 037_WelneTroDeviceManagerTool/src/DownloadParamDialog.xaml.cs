/*
 * Downloads a parameter XML file to a protocol converter. On OK, the native KonNaDAPI converts the
 * file into a point table and configuration data. These are joined and sent over a UDP connection
 * in 512-byte packets with command 0xff09, each packet retried through SendData. A closing 0xff0B
 * command then carries a CRC of the whole payload for the device to verify. A device handle and a
 * UDP handle are opened fresh for each OK click and closed afterwards.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using LanraBex.Entity;
using LanraBex.DeviceAPI;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using LanraBex.GPRSDTUService.DTUCommunication;

using WelneTro.DeviceManagerTool;
using WelneTro.Communication;
using WelneTro.DataSerialization;
using System.IO;
using System.Runtime.InteropServices;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public partial class DownloadParamDialog : BasePopupDialog
    {
        /// <summary>
        /// Passed with m_DeviceMAC to CreateNetworkDeviceW to build the device handle.
        /// </summary>
        int m_DeviceModelId = 0;
        #region 通用属性
        /// <summary>
        /// 协议版本号
        /// </summary>
        public static readonly System.Windows.DependencyProperty ProtocolVersionProperty = DependencyProperty.Register("ProtocolVersion", typeof(int), typeof(DownloadParamDialog), new UIPropertyMetadata(8));
        /// <summary>
        /// Defaults to 8 through the property metadata but is overwritten by the constructor. The
        /// value is passed to the XML conversion and written first in every packet sent.
        /// </summary>
        public int ProtocolVersion
        {
            get { return (int)GetValue(ProtocolVersionProperty); }
            set { this.SetValue(ProtocolVersionProperty, value); }
        }

        /// <summary>
        /// 参数配置文件
        /// </summary>
        public static readonly System.Windows.DependencyProperty ParamConfigFileProperty = DependencyProperty.Register("ParamConfigFile", typeof(string), typeof(DownloadParamDialog), new UIPropertyMetadata(""));
        /// <summary>
        /// Set by btnSelect_Click; the empty default means no file is chosen yet, which btnOK_Click
        /// rejects.
        /// </summary>
        public string ParamConfigFile
        {
            get { return (string)GetValue(ParamConfigFileProperty); }
            set { this.SetValue(ParamConfigFileProperty, value); }
        }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadParamDialog(int modelId, string mac, int protocolVersion,string ip)
        {
            InitializeComponent();

            // Fixed dialog size, set after InitializeComponent so it overrides any size from
            // markup.
            this.Width = 380;
            this.Height = 260;
            this.Header = MultiLanguageHelper.GetMultiLanguage("Common.DownloadParams");

            m_DeviceModelId = modelId;
            // The MAC identifies the device for CreateNetworkDeviceW, and the IP is the UDP target
            // given to CreateUdpConnectW.
            m_DeviceMAC = mac;
            this.ProtocolVersion = protocolVersion;
            this.m_IP = ip;
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog progressFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Only .xml files are listed, matching the XML-to-config conversion done on OK.
            progressFileDialog.Filter = "*.xml|*.xml";
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as no selection.
            if (true == progressFileDialog.ShowDialog())
            {
                this.ParamConfigFile = progressFileDialog.FileName;
            }
        }
        string m_DeviceMAC = "";
        string m_IP = "";
        
        /// <summary>
        /// 确定
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // All three input checks run before any native handle is created, so an early return
            // leaves nothing to close.
            if (string.IsNullOrWhiteSpace(this.txtProtocolVersion.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.VersionNotEmpty",this));
                return;
            }
            if (string.IsNullOrWhiteSpace(this.ParamConfigFile))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.SelectConfigFile",this));
                return;
            }
            if (!System.IO.File.Exists(this.ParamConfigFile))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.ConfigFileNotExist",this));
                return;
            }

            //下载参数
            IntPtr deviceHandle = IntPtr.Zero;
            IntPtr udpHandle = IntPtr.Zero;
            try
            {
                deviceHandle = KonNaDAPI.CreateNetworkDeviceW( m_DeviceModelId, IntPtr.Zero, m_DeviceMAC);
                if (!KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.DownloadFailed",this));
                    TestHelper.OutputMsg("下载参数失败，原因：创建设备对象失败，返回句柄为：" + deviceHandle.ToString(), true);
                    return;
                }

                // If the UDP connection fails, the device handle already created is closed here,
                // because the normal close calls at the end are not reached.
                udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, m_IP, 0);
                if (!KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.DownloadFailed",this));
                    TestHelper.OutputMsg("下载参数失败，原因：创建通讯对象失败，返回句柄为：" + udpHandle.ToString(), true);
                    return;
                }

                byte[] buffer = System.IO.File.ReadAllBytes(this.ParamConfigFile);
                CovtConfigData covtConfigData = new CovtConfigData();
                // Each of the three native output buffers gets 1 MiB (1,048,576 bytes), and the
                // matching *BufferSize field tells the converter that capacity.
                uint covtSize = 1024 * 1024;
                covtConfigData.m_nConfigDataBufferSize = covtSize;
                covtConfigData.m_pConfigData = Marshal.AllocHGlobal((int)covtSize);
                covtConfigData.m_nPointTableBufferSize = covtSize;
                covtConfigData.m_pPointTable = Marshal.AllocHGlobal((int)covtSize);
                covtConfigData.m_nMuxBaseTableBufferSize = covtSize;
                covtConfigData.m_pMuxBaseTable = Marshal.AllocHGlobal((int)covtSize);

                bool isDowloadSuccess = false;
                // Conversion counts as successful only when the call returns true and m_dwError is
                // 0; anything else goes to the failure log below.
                isDowloadSuccess = KonNaDAPI.MakeCovtConfigDataFromXml_Version(buffer, buffer.Length, this.ProtocolVersion, ref covtConfigData);
                if (isDowloadSuccess&&covtConfigData.m_dwError == 0)
                {
                    // Reset so the flag becomes true only after the device accepts the final CRC
                    // check, not just after conversion.
                    isDowloadSuccess = false;
                    //--*发送配置数据包*----------------------------------------------
                    //---将点表和配置数据组合拼包,以{点表数据+配置数据}方式组合,发送给协议转换仪 
                    byte[] sendDataBuffer = new byte[covtConfigData.m_nPointTableSize + covtConfigData.m_nConfigDataSize];
                    Marshal.Copy(covtConfigData.m_pPointTable, sendDataBuffer, 0, (int)covtConfigData.m_nPointTableSize);
                    Marshal.Copy(covtConfigData.m_pConfigData, sendDataBuffer, (int)covtConfigData.m_nPointTableSize, (int)covtConfigData.m_nConfigDataSize);

                    // Packet count rounds up: 1200 bytes gives ceil(2.34) = 3 packets at offsets
                    // 0, 512 and 1024, of 512, 512 and 176 bytes.
                    int packageCount = (int)Math.Ceiling(sendDataBuffer.Length / (512.0));
                    int packageOffset = 0;
                    bool isResult = true;
                    for (int i = 0; i < packageCount; i++)
                    {
                        // Start offset is saved before ReadBytes advances packageOffset, so each
                        // header carries the position where its packet begins.
                        int offset = packageOffset;
                        byte[] sendPackageBuffer = ReadBytes(sendDataBuffer, 512, ref packageOffset);
                        // ReadBytes returns null once no bytes remain; that packet is skipped
                        // instead of sending an empty body.
                        if (sendPackageBuffer != null && sendPackageBuffer.Length > 0)
                        {
                            //编组发送数据
                            System.IO.MemoryStream msw = new System.IO.MemoryStream();
                            // Packet layout is protocol version, total payload length, packet
                            // offset, packet length, then the packet bytes, in that order.
                            BaseParseUtility.WriteObject(msw, this.ProtocolVersion);     //编组协议版本
                            BaseParseUtility.WriteObject(msw, sendDataBuffer.Length);     //编组总长度
                            BaseParseUtility.WriteObject(msw, offset); //编组包偏移地址
                            BaseParseUtility.WriteObject(msw, sendPackageBuffer.Length); //编组包体长度
                            BaseParseUtility.WriteObject(msw, sendPackageBuffer);        //编组包内容
                            byte[] sendData = msw.ToArray();
                            msw.Close();
                            msw.Dispose();
                            //发送数据
                            isResult = this.SendData(udpHandle, deviceHandle, sendData, 0);
                            if (!isResult)
                            {
                                break;
                            }
                        }
                    }

                    // Native buffers are released here, after their contents have been copied into
                    // the managed sendDataBuffer.
                    Marshal.FreeHGlobal(covtConfigData.m_pConfigData);
                    Marshal.FreeHGlobal(covtConfigData.m_pPointTable);
                    Marshal.FreeHGlobal(covtConfigData.m_pMuxBaseTable);

                    if (isResult)
                    {
                        // The CRC covers the whole joined payload and is sent with the version and
                        // total length, so the device can check the data it assembled from all
                        // packets.
                        int crc = GetCrcCCITT(sendDataBuffer);
                        System.IO.MemoryStream msw = new System.IO.MemoryStream();
                        BaseParseUtility.WriteObject(msw, this.ProtocolVersion);     //编组协议版本
                        BaseParseUtility.WriteObject(msw, sendDataBuffer.Length);     //编组总长度
                        BaseParseUtility.WriteObject(msw, crc); //编组校验

                        byte[] sendData = msw.ToArray();
                        msw.Close();
                        msw.Dispose();

                        byte[] readBuffer = new byte[100];
                        int readBufferLength = readBuffer.Length;
                        // Sends command 0xff0B and expects reply 0xff0C in readBuffer.
                        // readBufferLength is passed by reference, and 2000 is the call's final
                        // wait argument.
                        int iReadResult = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xff0B, sendData, sendData.Length, 0xff0C, readBuffer, ref readBufferLength, 2000);
                        if (iReadResult == 0)
                        {
                            int rOffset = 0;

                            // The first Int32 of the reply is the device's verdict; only 0 marks
                            // the download as successful.
                            int result = BaseParseUtility.ReadInt32(readBuffer, ref rOffset);
                            if (result == 0)
                            {
                                isDowloadSuccess = true;
                            }
                            else
                            {
                                TestHelper.OutputMsg("数据参数校验失败，返回错误码：" + result, true);
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg("数据参数校验失败!", true);
                        }
                    }
                }
                else
                {
                    // Logs both the conversion return value and m_dwError, since either one can
                    // cause this branch.
                    TestHelper.OutputMsg(string.Format("下载参数失败，返回结果：{0} 错误码：{1}",isDowloadSuccess,covtConfigData.m_dwError), true);
                    isDowloadSuccess = false;
                }
                if (isDowloadSuccess)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.DownloadSuccess",this), new UiMessageBox.OKAndCanelEvenTreatment((dialogResult) => {
                        this.DialogResult = LanraBex.Windows.DialogResult.None;
                    }));
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.DownloadFailed",this));
                }

                // Both handles are closed on every path that reaches the end of the try block,
                // whether the download succeeded or failed.
                KonNaDAPI.CloseKndHandle(udpHandle);
                KonNaDAPI.CloseKndHandle(deviceHandle);
            }
            catch (Exception ex)
            {
                // An exception can happen before either handle exists, so each one is checked
                // before it is closed.
                if (KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                {
                    KonNaDAPI.CloseKndHandle(udpHandle);
                }
                if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                TestHelper.OutputMsg("下载参数失败，原因：" + ex.Message, true);
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DownloadParamDialog.DownloadFailed",this));
            }
        }

        private bool SendData(IntPtr udpHandle, IntPtr deviceHandle, byte[] sendData, int index)
        {
            // index counts attempts for the same packet. Starting at 0, repeated result 2 recurses
            // with 1, 2 and then 3, which stops here. So one packet is sent at most three times.
            if (index >= 3)
            {
                TestHelper.OutputMsg("下载失败，超过了重试的次数!", true);
                return false;
            }
            byte[] readASKBuffer = new byte[100];
            int readASKBufferLength = readASKBuffer.Length;
            TestHelper.OutputMsg("开始发送0xff09命令，数据长度：" + sendData.Length, true);
            // Sends command 0xff09 and waits for reply 0xff0A, with 5000 as the final wait
            // argument; a non-zero return means no usable reply.
            int iASKReadResult = KonNaDAPI.DoC2000ProtocolFunction(udpHandle, deviceHandle, 0xff09, sendData, sendData.Length, 0xff0A, readASKBuffer, ref readASKBufferLength, 5000);

            if (iASKReadResult == 0)
            {
                int offset = 0;
                int result = BaseParseUtility.ReadInt32(readASKBuffer, ref offset);

                TestHelper.OutputMsg("发送0xff09命令返回，结果码：" + result, true);

                // Reply codes: 0 and 1 both accept the packet, 2 resends the same packet, and 3 or
                // any other value ends the download.
                switch (result)
                {
                    case 0:
                        return true;
                    case 1:
                        return true;
                    case 2:
                        index += 1;
                        TestHelper.OutputMsg("下载失败，重新下载本包!", true);
                        return this.SendData(udpHandle, deviceHandle, sendData, index);
                    case 3:
                        TestHelper.OutputMsg("下载出错，停止或从头下载!", true);
                        return false;
                    default:
                        return false;
                }
            }
            else
            {
                TestHelper.OutputMsg("发送0xff09命令失败，返回结果：" + iASKReadResult, true);
                return false;
            }
        }

        /// <summary>
        /// 从包中读取字节数组
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="readLength"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private byte[] ReadBytes(byte[] buffer, int readLength, ref int offset)
        {
            byte[] readBuffer = null;
            // When a full readLength fits from offset, exactly that many bytes are copied.
            // Otherwise only the remainder is copied; for example, a 1200-byte buffer at offset
            // 1024 gives 176 bytes. With nothing left, the result is null and offset does not
            // move.
            if (buffer.Length >= (readLength + offset))
            {
                readBuffer = new byte[readLength];
                Array.Copy(buffer, offset, readBuffer, 0, readBuffer.Length);
                offset = offset + readLength;
            }
            else
            {
                int last = buffer.Length - offset;
                if (last > 0)
                {
                    readBuffer = new byte[last];
                    Array.Copy(buffer, offset, readBuffer, 0, readBuffer.Length);
                    offset = offset + last;
                }
            }
            return readBuffer;
        }
        private int GetCrcCCITT(byte[] pData)
        {
            // Bitwise CRC with polynomial 0x1021 and initial value 0, taking each byte's bits from
            // most significant to least. For every bit, the register shifts left and XORs the
            // polynomial when its top bit was set, then XORs it again when the data bit is 1.
            // Empty input returns 0, and results lie in 0 to 65535.
            ushort mc_usinit = 0;
            int i, j;
            for (j = 0; j < pData.Length; j++)
            {
                for (i = 128; i != 0; i >>= 1)
                {
                    if ((mc_usinit & 0x8000) != 0)
                    {
                        mc_usinit <<= 1;
                        mc_usinit ^= 0x1021;
                    }
                    else
                    {
                        mc_usinit <<= 1;
                    }
                    if ((pData[j] & i) != 0)
                        mc_usinit ^= 0x1021;
                }
            }
            return mc_usinit;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
    }
}
