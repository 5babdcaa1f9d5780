/*
 * Shows and changes one on/off synchronization setting held by the server, through the connection
 * given to the constructor. Construction sends a query, and a successful reply sets the checkbox.
 * OK sends the checkbox state back and sets the OK result only when the server reports success.
 * Any failed reply shows a localized message with the error code's text added.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Message;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// SetIsOpenSynchronousDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetIsOpenSynchronousDialog : BasePopupDialog
    {
        #region 成员变量

        /// <summary>
        /// 通信
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SetIsOpenSynchronousDialog(LanraBexServerTcpCommunication communication)
        {
            this.InitializeComponent();

            this.Header = MultiLanguageHelper.GetMultiLanguage("SetIsOpenSynchronousDialog.Header", this);
            // The connection must be stored before the query below, because GetIsOpenSynchronous
            // sends nothing when it is null.
            this.m_Communication = communication;

            GetIsOpenSynchronous();
        }

        #endregion

        #region 内部函数

        /// <summary>
        /// 获得是否打开同步
        /// </summary>
        private void GetIsOpenSynchronous()
        {

            // With no connection, no query is sent and the checkbox keeps its initial state.
            if (this.m_Communication != null)
            {
                LanraBexMessageBag mb = new LanraBexMessageBag(393220);
                this.m_Communication.SendMessageBag(mb, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.SUCCESS)
                    {
                        // A successful reply with no data leaves the checkbox unchanged.
                        if (rndMsg.MessageData.Count>0)
                        {
                            int status = (int)rndMsg.MessageData[0];
                            // A nonzero status checks the box and zero clears it: for example, 1
                            // gives true.
                            cbIsOpenSynchronous.IsChecked = Convert.ToBoolean(status);
                        }
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetIsOpenSynchronousDialog.GetOpenLanraBexSynchronousFail", this)+Services.GetText(rndMsg.Head.ErrorCode), null);
                    }
                }, 100000);
            }
        }


        #endregion

        #region 事件处理函数

        /// <summary>
        /// btnOK按钮单击处理函数
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Without a connection, OK sends nothing and sets no result.
            if (this.m_Communication != null)
            {
                LanraBexMessageBag mb = new LanraBexMessageBag(393219);
                // The checkbox is sent as an integer: checked sends 1 and cleared sends 0.
                mb.MessageData.Add(Convert.ToInt32(cbIsOpenSynchronous.IsChecked.Value));
                this.m_Communication.SendMessageBag(mb, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.SUCCESS)
                    {
                        // The OK result is set only on success; on failure only the error message
                        // is shown.
                        base.DialogResult = LanraBex.Windows.DialogResult.OK;
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetIsOpenSynchronousDialog.SetOpenLanraBexSynchronousFail", this) + Services.GetText(rndMsg.Head.ErrorCode), null);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// btnCancel按钮单击处理函数
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel sends nothing, so the server setting is left as it was.
            base.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        #endregion
    }
}
