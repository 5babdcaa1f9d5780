/*
 * Lets the user pick e-mail recipients from person records held on the servers in
 * ServerManager.Communications. On construction it sets the title and two list columns, then sends
 * one query per communication. Each reply arrives through a callback, and its rows are added to
 * the list as they come in. Clicking OK copies the selected entries into CurrSelectEmailList,
 * which the caller reads after the dialog closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelneTro.MessageCommonStruct;
using WelneTro.UiMessage;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
	public partial class SelectEmailPersonDialog : BasePopupDialog
	{
		/// <summary>
		/// Rebuilt only by the OK handler, so it stays empty when the dialog is cancelled.
		/// </summary>
		public List<EmailInfo> CurrSelectEmailList = new List<EmailInfo>();

		public SelectEmailPersonDialog()
		{
			InitializeComponent();
			Init();
		}

		private void Init()
		{
			base.Header = MultiLanguageHelper.GetMultiLanguage("SelectEmailPersonDialog.Title", this);
			lbEmailPersonList.AddField(MultiLanguageHelper.GetMultiLanguage("SelectEmailPersonDialog.Name", this), "DataItem.Name", 60.0);
			lbEmailPersonList.AddField("Email", "DataItem.Email", 60.0);
			foreach (UiServerTcpCommunication communication in FrameworkWindowHolder.FrameworkWindow.ServerManager.Communications)
			{
				GetEmailPerson(communication);
			}
		}

		private void GetEmailPerson(UiServerTcpCommunication communication)
		{
			// The left join keeps persons without a card holder row; their name column is then
			// DBNull, which becomes an empty name below.
			string sql = "select b.strName,a.strEmail from dbo.PersonTable a left join dbo.CardHolderTable b on a.nID=b.nID and a.nServerNO=b.nServerNO where a.strEmail is not null and a.strEmail<>''";
			UiMessageBag msgSnd = new UiMessageBag(524289, communication.TopLevelServerNO, 0, false);
			msgSnd.MessageData.Add(sql);
			if (communication != null)
			{
				SendBagCallback callback = delegate(UiServerTcpCommunication comm, UiMessageBag msgRnd, UiMessageBag msgRst)
				{
					if (ResultCodeEnumJudgeHelper.IsSucceeded(msgRnd.Head.ErrorCode))
					{
						// The result table is read from slot 3 of the reply; any other type there
						// adds nothing.
						DataTable data = msgRnd.MessageData[3] as DataTable;
						if (data != null && data.Rows.Count > 0)
						{
							for (int i = 0; i < data.Rows.Count; i++)
							{
								EmailInfo email = new EmailInfo();
								email.Name = data.Rows[i][0].ToString();
								email.Email = data.Rows[i][1].ToString();
								// Rows from every server pile into the same list, with no
								// duplicate check here.
								lbEmailPersonList.SetItem(email, false);
							}
						}
					}
				};
				communication.SendMessageBag(msgSnd, callback);
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			CurrSelectEmailList = new List<EmailInfo>();
			foreach (NameObjectItemViewModel selectedItem in lbEmailPersonList.SelectedItems)
			{
				EmailInfo email = selectedItem.DataItem as EmailInfo;
				// Contains uses EmailInfo's equality, so an entry already collected is not added
				// twice.
				if (email != null && !CurrSelectEmailList.Contains(email))
				{
					CurrSelectEmailList.Add(email);
				}
			}
			base.DialogResult = Windows.DialogResult.OK;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = Windows.DialogResult.Cancel;
		}
	}
}
