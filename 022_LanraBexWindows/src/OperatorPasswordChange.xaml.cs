/*
 * A popup dialog that changes the password of one operator object held on a server. The
 * constructor makes a blocking request for the operator by its identity and keeps the returned
 * object in m_operator. Clicking OK checks the two password boxes, writes the new password onto
 * that stored object and sends it back without waiting. The dialog closes with OK only once the
 * reply reports success. If the load did not fill m_operator, saving does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro.UiObject;
using WelneTro.UiMessage;
using WelneTro.MessageCommonStruct;

namespace LanraBex.Windows
{
	/// <summary>
	/// OperatorPasswordChange.xaml 的交互逻辑
	/// </summary>
	public partial class OperatorPasswordChange : BasePopupDialog
	{
		private UiServerNO m_TopServerNo;
		private UiServerNO m_serverNo;
		private UiServerTcpCommunication m_Communicator;
		/// <summary>
		/// Set by GetOperatorObject only when the reply has no per-object results and at least one
		/// object. Otherwise it stays null, and SaveOperatorObject returns without a message.
		/// </summary>
		private UiOperator m_operator;

		public OperatorPasswordChange(UiServerTcpCommunication communication,UiServerNO serverId,UiObjectIdentity objectIndentity)
		{
			InitializeComponent();

			m_Communicator = communication;
			m_TopServerNo = communication.TopLevelServerNO;
			m_serverNo = serverId;

			// Runs inside the constructor and waits for the server's reply, so the dialog is only
			// constructed after the lookup finishes.
			GetOperatorObject(objectIndentity);
		}

		private void GetOperatorObject(UiObjectIdentity objectIndentity)
		{
            if (m_Communicator != null)
            {
                UiMessageBag bag = new UiMessageBag(7, m_serverNo, 0);
                bag.MessageData = new List<object>();
                // The request data is the save-mode flags followed by a one-item list holding the
                // requested identity.
                bag.MessageData.Add(UiObjectSaveMode.None | UiObjectSaveMode.All);
                List<UiObjectIdentity> names = new List<UiObjectIdentity>();
                names.Add(objectIndentity);
                bag.MessageData.Add(names);
                // Blocks the calling thread until the reply arrives.
                UiMessageBag result = m_Communicator.SendMessageBagWait(bag);

                if (result.Head.ErrorCode == ResponseError.OK)
                {
                    List<OperatingResultsStruct> errorData = result.MessageData[0] as List<OperatingResultsStruct>;
                    List<UiNameObject> objectData = result.MessageData[1] as List<UiNameObject>;
                    // Any entry in the result list is treated as a failure. The first entry's text
                    // is shown after a localized prefix, and dismissing the box sets DialogResult
                    // to Cancel. BeginInvoke queues this, so it runs after the constructor
                    // returns.
                    if (errorData != null && errorData.Count > 0)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action)delegate
                        {
                            UiMessageBox.ShowDialog(
                            string.Format("{0} {1}",
                            WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("OperatorPasswordChange.GetOperatorFailed", this),
                            WelneTro.Utility.MultiLanguage.Services.GetText(errorData[0].OperationResult)),
                            result1 =>
                            {
                                this.DialogResult = Windows.DialogResult.Cancel;
                            });
                        });
                    }
                    else
                    {
                        if (objectData.Count > 0)
                        {
                            m_operator = (UiOperator)objectData[0];
                        }
                    }
                }
            }
		}

		private void SaveOperatorObject()
		{
			// Checks run in order: at least 6 characters, then both boxes equal. For example,
			// "abc12" typed twice fails the length check.
			if (txtPassword.Password.Length < 6)
			{
				string info = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorPasswordChange.PasswordLength");
				UiMessageBox.ShowDialog(info);
				return;
			}

			if (txtPassword.Password != txtPassword2.Password)
			{
				string info = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorPasswordChange.PasswordSet");
				UiMessageBox.ShowDialog(info);
				return ;
			}

			if (m_operator == null)
				return ;

			// The password is written onto the stored object before sending, so a rejected save
			// still leaves the new value in m_operator.
			m_operator.Password = txtPassword.Password;

            if (m_Communicator != null)
            {
                UiMessageBag bag = new UiMessageBag(13, m_serverNo, 0);
                bag.MessageData = new List<object>();
                List<UiNameObject> names = new List<UiNameObject>();
                names.Add(m_operator);
                bag.MessageData.Add(names);
                // The callback reads the reply's first entry as the result list. A non-empty list
                // shows a message only when its first result failed, and the dialog stays open. An
                // empty list with a successful head shows a success message, and dismissing it
                // sets DialogResult to OK and closes.
                m_Communicator.SendMessageBag(bag, (comm, rndMsg, rstMsg) =>
                {
                    if (rndMsg.MessageData.Count > 0)
                    {
                        List<OperatingResultsStruct> errorData = rndMsg.MessageData[0] as List<OperatingResultsStruct>;
                        if (errorData.Count > 0)
                        {
                            OperatingResultsStruct data = errorData[0];
                            if (data.OperationResult.IsFailed())
                            {
                                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.Services.Text.GetText(data.OperationResult));
                            }
                        }
                        else if (rndMsg.Head.ErrorCode.IsSucceeded())
                        {
                            string info = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("OperatorPasswordChange.Success", this);
                            UiMessageBox.ShowDialog(info, result1 =>
                            {
                                this.DialogResult = Windows.DialogResult.OK;
                                Close();
                            });
                        }
                    }
                });
            }
		}

        #region Button事件
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SaveOperatorObject();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult here.
            Close();
        }
        #endregion
    }
}
