/*
 * Holds the operator detail form shown inside the operator wizard and exposes its inputs as plain
 * properties that the wizard reads when saving. Text fields and the two password boxes are read
 * straight from their controls. The photo, linked person and fingerprint data live in dependency
 * properties or auto-properties that buttons on the form change. The photo starts as the
 * application's default operator image and is replaced by a browsed image or reset by the clear
 * button. Fingerprint entries are placeholder images, and clearing them also drops FingerData.
 * Entering and leaving the page always succeed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WelneTro.UiObject;
using System.Collections.Generic;
using WelneTro.UiMessage;
using System.Collections.ObjectModel;
using System.Linq;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.SystemDialogControl;
using WelneTro.MessageCommonStruct;
using LanraBex.Windows.Dialog;
using LanraBex.Helper;


namespace LanraBex.Windows
{
	/// <summary>
	/// Interaction logic for OperatorDetailWizardPage.xaml
	/// </summary>
	public partial class OperatorDetailWizardPage : BaseUserControl, IWizardContent
	{
		/// <summary>
		/// 操作员指纹图片
		/// </summary>
		public static readonly DependencyProperty FingerprintImageSourceProperty = DependencyProperty.Register(
			"FingerprintImageSource",
			typeof(ObservableCollection<object>),
			typeof(OperatorDetailWizardPage),
			new FrameworkPropertyMetadata(null));

		public ObservableCollection<object> FingerprintImageSource
		{
			get
			{
				// The collection defaults to null and is created only on first use by
				// AddFingerprintImage, so readers must allow for null.
				return (ObservableCollection<object>)GetValue(OperatorDetailWizardPage.FingerprintImageSourceProperty);
			}
			set
			{
				SetValue(OperatorDetailWizardPage.FingerprintImageSourceProperty, value);
			}
		}

		private UiServerNO m_serverNO;

		private UiServerNO m_topServerId = WelneTro.UiObject.UiServerNO.Empty;

		/// <summary>
		/// Reset to zero together with the fingerprint data when the user confirms clearing.
		/// </summary>
		private int m_tempPrintCount;

		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="topServerId">顶层server编号</param>
		/// <param name="serverNo">线长server编号</param>
		public OperatorDetailWizardPage(UiServerNO topServerId, UiServerNO serverNo)
		{
			this.InitializeComponent();
			// A freshly built page already carries the default operator image as its photo.
			SetDefaultPhotoUri();
			this.m_topServerId = topServerId;
			this.m_serverNO = serverNo;

			// Empty means no linked person, and the wizard attaches a person key only when this
			// differs from Empty.
			RelatePersonnelIdentity = WelneTro.MessageCommonStruct.UiObjectIdentity.Empty;
		}

		/// <summary>
		/// 用户名是否可以编辑
		/// </summary>
		public bool UserNameTextEnable
		{
			set
			{
				// The setter only toggles read-only. The box stays visible, and its text can still
				// be set from code.
				this.txtUserName.IsReadOnly = !value;
			}
		}

		/// <summary>
		/// 用户名
		/// </summary>
		public string UserName
		{
			get { return txtUserName.Text; }
			set { txtUserName.Text = value; }
		}

		/// <summary>
		/// 密码
		/// </summary>
		public string Password1
		{
			// Returns the password control's contents as a plain string. The wizard requires at
			// least six characters and both entries to be equal.
			get { return txtPassWord1.Password; }
			set { txtPassWord1.Password = value; }
		}

		/// <summary>
		/// 密码
		/// </summary>
		public string Password2
		{
			get { return txtPassWord2.Password; }
			set { txtPassWord2.Password = value; }
		}

		/// <summary>
		/// 操作员名称
		/// </summary>
		public string OperatorName
		{
			get { return txtName.Text; }
			set { txtName.Text = value; }
		}

		/// <summary>
		/// 部门
		/// </summary>
		public string Department
		{
			get { return txtDepartment.Text; }
			set { txtDepartment.Text = value; }
		}

		/// <summary>
		/// 身份证号码
		/// </summary>
		public string CardID
		{
			get { return txtCardID.Text; }
			set { txtCardID.Text = value; }
		}

		/// <summary>
		/// 电话
		/// </summary>
		public string Telphone
		{
			get { return txtPhone.Text; }
			set { txtPhone.Text = value; }
		}

		/// <summary>
		/// 地址
		/// </summary>
		public string Address
		{
			get { return txtAddress.Text; }
			set { txtAddress.Text = value; }
		}

		/// <summary>
		/// 备注
		/// </summary>
		public string Remark
		{
			get { return txtRemark.Text; }
			set { txtRemark.Text = value; }
		}

		/// <summary>
		/// 指纹数据
		/// </summary>
		public Dictionary<int, byte[]> FingerData { get; set; }

		/// <summary>
		/// 指纹数量
		/// </summary>
		public int FingerNumber { get; set; }

		/// <summary>
		/// 指纹类型
		/// </summary>
		public int FingerType { get; set; }

		/// <summary>
		/// 密码输入框是否显示
		/// </summary>
		/// <param name="visibility"></param>
		public void SetPasswordVisibility(bool visibility)
		{
			// Passing true does not re-show boxes that an earlier false call collapsed.
			if (visibility == false)
			{
				this.spPassWord1.Visibility = Visibility.Collapsed;
				this.spPassWord2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// 操作人员
		/// </summary>
		public UiObjectIdentity RelatePersonnelIdentity { get; set; }

		/// <summary>
		/// 操作人员
		/// </summary>
		public static readonly DependencyProperty RelatePersonnelProperty = DependencyProperty.Register(
			"RelatePersonnel",
			typeof(string),
			typeof(OperatorDetailWizardPage),
			new UIPropertyMetadata(""));

		/// <summary>
		/// 操作人员
		/// </summary>
		public string RelatePersonnel
		{
			get { return (string)GetValue(RelatePersonnelProperty); }
			set { SetValue(RelatePersonnelProperty, value); }
		}

		public static readonly DependencyProperty PhotoSourceProperty = DependencyProperty.Register(
				"PhotoSource",
				typeof(BitmapImage),
				typeof(OperatorDetailWizardPage),
				new UIPropertyMetadata(null));

		/// <summary>
		/// 照片
		/// </summary>
		public BitmapImage PhotoSource
		{
			get { return (BitmapImage)GetValue(PhotoSourceProperty); }
			set { SetValue(PhotoSourceProperty, value); }
		}

		#region IWizardContent 成员

		public string WizardContentTitle
		{
			get
			{
				// The title is looked up in the current language on every read. The setter ignores
				// assigned values, as do the other interface setters.
				string strValue = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorDetailWizardPage.WizardContentTitle");
				return strValue;
			}
			set
			{ }
		}

		public string WizardContentDescription
		{
			get
			{
				string strValue = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorDetailWizardPage.WizardContentDescription");
				return strValue;
			}
			set
			{ }
		}

		public bool ExitPage(object dataAccepter)
		{
			// Both navigation hooks always return true, so the page never blocks moving through
			// the wizard. Field checks happen only when the wizard finishes.
			return true;
		}

		public bool EnterPage(object initiator)
		{
			return true;
		}

		public Uri IconPath
		{
			get
			{
				return new Uri(@"pack://siteoforigin:,,,/Images/MainMenu/OperatSetting.png"); ;
			}
			set
			{}
		}

		#endregion

		/// <summary>
		/// 关联人员
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnlinkPersonnel_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// 解除关联
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnUnlinkPersonnel_Click(object sender, RoutedEventArgs e)
		{
			// Both the identity and its display text are cleared, so the wizard will send an empty
			// person set.
			RelatePersonnelIdentity = UiObjectIdentity.Empty;
			RelatePersonnel = "";
		}

		private void btnAddFingerprint_Click(object sender, RoutedEventArgs e)
		{
		}

		public void AddFingerprintImage(int imageCount)
		{
			if (this.FingerprintImageSource == null)
			{
				this.FingerprintImageSource = new ObservableCollection<object>();
			}
			// The limit is the number of FingerPrinterIndex values. It is checked once before
			// adding, so a whole batch is added whenever the collection is below it.
			int num = Enum.GetValues(typeof(FingerPrinterIndex)).Length;
			if (this.FingerprintImageSource.Count < num)
			{
				Image image = null;
				BitmapImage bitmapImage = null;
				for (int i = 0; i < imageCount; i++)
				{
					image = new Image();
					bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					// Each entry is a separate Image showing the same placeholder picture, not
					// captured fingerprint data.
					bitmapImage.UriSource = new Uri(@"pack://siteoforigin:,,,/Images\WizardWindow\PersonnelSettingWizard\Fingerprint.jpg");
					bitmapImage.EndInit();
					image.Source = bitmapImage;
					this.FingerprintImageSource.Add(image);
				}
			}
		}

		private void RemoveFingerPrintImage(int imageCount)
		{
			if (this.FingerprintImageSource != null)
			{
				// Entries are removed from the end, and the loop stops once the collection is
				// empty, so a count larger than the collection just empties it.
				for (int i = 0; i < imageCount && this.FingerprintImageSource.Count > 0; i++)
				{
					this.FingerprintImageSource.RemoveAt(this.FingerprintImageSource.Count - 1);
				}
			}
		}

		private void btnClearFingerprint_Click(object sender, RoutedEventArgs e)
		{
			UiMessageBox.ShowDialog(
				WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("OperatorDetailWizardPage.ConfirmRemoveFinger", this),
				WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.MsgBoxTitle.Tip"),
				UiMessageIcons.Tips,
				UiMessageButtons.YesNO,
				(dialogResult) =>
				{
					// Only a Yes answer clears anything. Setting FingerData to null makes the
					// wizard skip fingerprint storage on save.
					if (dialogResult == DialogResult.Yes)
					{
						this.ClearFingerprintImage();
						this.FingerData = null;
						this.m_tempPrintCount = 0;
					}
				});
		}

		public void ClearFingerprintImage()
		{
			if (this.FingerprintImageSource != null)
			{
				this.FingerprintImageSource.Clear();
			}
		}

		private void SetDefaultPhotoUri()
		{
			BitmapImage photoImage = new BitmapImage();


			photoImage.BeginInit();
			// Path.Combine receives one already concatenated string, so the result is the
			// application path followed by the image's relative path. The wizard later reads the
			// photo bytes from this file.
			photoImage.UriSource = new Uri(Path.Combine(WelneTro.Services.UiServices.Path.AppPath + "/Images/Operator/Operator.jpg"));
			photoImage.EndInit();

			PhotoSource = photoImage;
		}

		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			// A save-file dialog with an image preview picks the picture, and the chosen image's
			// path comes from its TempImagePath.
			UiSaveFileDialog openFile = new UiSaveFileDialog();

			openFile.Filter = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("PersonnelDetailRentHouse.PictureFile", this) + "(*.bmp;*.gif;*.jpg;*.png;*.wmf)|*.bmp;*.gif;*.jpg;*.png;*.wmf";

			openFile.PreviewImageVisibility = Visibility.Visible;
			openFile.PreviewImageAreaWidth = 250;
			openFile.ShowDialog((senderX, eX) =>
			{
				if (openFile.DialogResult == LanraBex.Windows.DialogResult.OK)
				{
					string fullfilename = openFile.TempImagePath;
					if (fullfilename != null)
					{
						try
						{
							// Any failure loading the image is swallowed, and the previous photo
							// stays.
							this.PhotoSource = new BitmapImage(new Uri(fullfilename, UriKind.Absolute));
						}
						catch
						{ }
					}
				}
			}, false);
		}

		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			// Clearing restores the default photo rather than leaving the photo empty.
			SetDefaultPhotoUri();
		}

		private void btnUSBCamera_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
