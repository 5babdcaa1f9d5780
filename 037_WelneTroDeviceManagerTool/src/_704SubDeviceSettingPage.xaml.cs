/*
 * Wizard page listing up to 16 linked sub-devices in a checkable grid. Each row is a ListInfo
 * whose Tag is the underlying _704SubDeviceInfo. Rows are built from the caller's list the first
 * time EnterPage runs. After that, adding or deleting changes both the grid collection and that
 * caller-owned list, so the two stay in step. Add and Edit open _704SubDeviceInfoSettingPage with
 * the addresses used by the other devices, and refresh the grid only when that dialog returns OK.
 * The check boxes decide which rows Edit and Delete act on and whether those buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro.Utility.MultiLanguage;
using System.Collections.ObjectModel;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// _704SubDeviceSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _704SubDeviceSettingPage : UserControl,IWizardContent
    {
        /// <summary>
        /// The list handed in by the wizard. Additions and removals are applied to it directly, so
        /// the caller sees them without any copy-back.
        /// </summary>
        List<_704SubDeviceInfo> m_SubDeviceInfos = null;
        /// <summary>
        /// Guards EnterPage so the grid is built only once, even if the wizard enters this page
        /// again.
        /// </summary>
        private bool m_IsLoadData = false;
        /// <summary>
        /// A dependency property, so the XAML can bind the grid to the row collection. The
        /// collection is null until EnterPage first runs, and every handler below assumes it has
        /// been created.
        /// </summary>
        private static readonly DependencyProperty SubDeviceListProperty = DependencyProperty.Register("SubDeviceList", typeof(ObservableCollection<ListInfo>), typeof(_704SubDeviceSettingPage), new UIPropertyMetadata());

        private ObservableCollection<ListInfo> SubDeviceList
        {
            get { return (ObservableCollection<ListInfo>)GetValue(SubDeviceListProperty); }
            set { SetValue(SubDeviceListProperty, value); }
        }

        public _704SubDeviceSettingPage(List<_704SubDeviceInfo> subDeviceInfos)
        {
            m_SubDeviceInfos = subDeviceInfos;

            InitializeComponent();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The cap is checked against the grid count, which matches the backing list because
            // both change together. With 16 rows the dialog never opens.
            if (SubDeviceList.Count >= 16)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.16LinkageDevIsMax"));
                return;
            }
            
            _704SubDeviceInfo devInfo = new _704SubDeviceInfo();
            // The new device is not yet in m_SubDeviceInfos, so every existing address counts as
            // occupied.
            _704SubDeviceInfoSettingPage dg = new _704SubDeviceInfoSettingPage(devInfo, GetOccupiedAddress(devInfo));
            dg.Header = MultiLanguageHelper.GetMultiLanguage("Common.AddLinkageDev");
            dg.ShowDialog((obj, args) => {
                if (dg.DialogResult == DialogResult.OK)
                {
                    // The device is added only on OK. A cancelled dialog leaves the fresh object
                    // unreferenced and the lists unchanged.
                    AddSubDevice(devInfo);
                }
            });
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            ListInfo info = null;
            // Edit acts on the first checked row in grid order, even if several are checked.
            // CheckedChanged disables the button in that case.
            foreach (var listInfo in SubDeviceList)
            {
                if (listInfo.IsChecked)
                {
                    info = listInfo;
                    break;
                }
            }
            if (info == null)
            {                
                return;
            }

            // Excluding the edited device from the occupied set lets it keep its current address
            // while still refusing the others' addresses.
            _704SubDeviceInfoSettingPage dg = new _704SubDeviceInfoSettingPage(info.Tag, GetOccupiedAddress(info.Tag));
            dg.Header = MultiLanguageHelper.GetMultiLanguage("Common.EditLinkageDev");
            dg.ShowDialog((obj, args) => {
                if (dg.DialogResult == DialogResult.OK)
                {
                    // The dialog has already written to info.Tag, so only the grid's display text
                    // has to be refreshed.
                    ModifySubDevice(info);
                }
            });
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConfirmDeleteLinkageDev"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.OKAndCancel, (result) =>
            {
                if (result == DialogResult.OK)
                {
                    // Checked rows are gathered first and removed afterwards, because removing
                    // items from an ObservableCollection while enumerating it throws.
                    List<ListInfo> delData = new List<ListInfo>();
                    foreach (var listInfo in SubDeviceList)
                    {
                        if (listInfo.IsChecked)
                        {
                            delData.Add(listInfo);
                        }
                    }
                    foreach (var listInfo in delData)
                    {
                        RemoveSubDevice(listInfo);
                    }
                    
                    // Deleting rows changes which rows are checked, so the Edit and Delete buttons
                    // are re-evaluated. If no rows were checked, nothing is removed.
                    CheckedChanged(null, null);
                }
            });
        }

        #region IWizardContent
        public string WizardContentTitle
        {
            get;
            set;
        }

        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadData)
            {
                SubDeviceList = new ObservableCollection<ListInfo>();

                foreach (var devInfo in m_SubDeviceInfos)
                {
                    // isNew is false because these devices already come from m_SubDeviceInfos.
                    // Adding them again would duplicate entries.
                    AddSubDevice(devInfo, false); 
                }

                m_IsLoadData = true;
            }

            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            return true;
        }

        #endregion

        #region private methods

        private void AddSubDevice(_704SubDeviceInfo devInfo, bool isNew = true)
        {
            ListInfo listInfo = new ListInfo();
            // Order is the 1-based position. For example, with three rows the new row shows "4".
            listInfo.Order = (SubDeviceList.Count + 1).ToString();
            listInfo.Name = devInfo.DeviceName;
            listInfo.Address = devInfo.Address.ToString();
            listInfo.Model = DeviceModelManager.Single.GetSubDeviceModelString((int)devInfo.DeviceType);
            listInfo.Tag = devInfo;
            SubDeviceList.Add(listInfo); 
            if (isNew)
            {
                // New devices are appended to the caller's list too, keeping the grid and the
                // backing list the same length for the 16-device cap.
                m_SubDeviceInfos.Add(devInfo);
            }
        }
        private void ModifySubDevice(ListInfo listInfo)
        {
            // Copies the display fields again from the device object the edit dialog changed in
            // place. The row's Order is unchanged.
            _704SubDeviceInfo devInfo = listInfo.Tag;
            listInfo.Name = devInfo.DeviceName;
            listInfo.Address = devInfo.Address.ToString();
            listInfo.Model = DeviceModelManager.Single.GetSubDeviceModelString((int)devInfo.DeviceType);
        }

        private void RemoveSubDevice(ListInfo devInfo)
        {
            SubDeviceList.Remove(devInfo);

            // Removal from the backing list matches by the Tag reference.
            m_SubDeviceInfos.Remove(devInfo.Tag);

            // Remaining rows are renumbered so Order stays 1..n. For example, deleting row 2 of 4
            // leaves the rows showing 1, 2, 3.
            for (int i = 0; i < SubDeviceList.Count; i++)
            {
                SubDeviceList[i].Order = (i + 1).ToString();
            }
        }
        #endregion

        private void CheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as CheckBox;
            if (box != null)
            {
                // Applies the sender's state to every row. A null IsChecked counts as unchecked.
                SetCheckState(box.IsChecked.GetValueOrDefault());
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            SetCheckState(true);
        }

        private void ReverseSelect_Click(object sender, RoutedEventArgs e)
        {
            ReverseCheckState();
        }

        private void SetCheckState(bool state)
        {
            for (int i = 0; i < SubDeviceList.Count; i++)
            {
                SubDeviceList[i].IsChecked = state;
            }
        }

        private void ReverseCheckState()
        {
            for (int i = 0; i < SubDeviceList.Count; i++)
            {
                SubDeviceList[i].IsChecked = !SubDeviceList[i].IsChecked;
            }
        }

        private void CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Counting stops at 2, because the outcome only depends on whether zero, one or
            // several rows are checked.
            int selectedCount = 0;
            foreach (var listInfo in SubDeviceList)
            {
                if (listInfo.IsChecked)
                {
                    selectedCount++;
                    if (selectedCount > 1)
                    {
                        break;
                    }
                }
            }

            // Exactly one checked row enables both Edit and Delete. Two or more enable only
            // Delete. None disables both.
            if (selectedCount > 0)
            {
                if (selectedCount == 1)
                {
                    this.btnEdit.IsEnabled = true;
                }
                else
                {
                    this.btnEdit.IsEnabled = false;
                }

                this.btnDelete.IsEnabled = true;
            }
            else
            {
                this.btnDelete.IsEnabled = false;
                this.btnEdit.IsEnabled = false;
            }
        }

        private List<int> GetOccupiedAddress(_704SubDeviceInfo info = null)
        {
            List<int> res = new List<int>();
            foreach (var devInfo in m_SubDeviceInfos)
            {
                // The comparison is by reference. With the default null no device is skipped, so
                // all addresses are returned.
                if (devInfo != info)
                {
                    res.Add((int)devInfo.Address);
                }
            }

            return res;
        }
    }

    /// <summary>
    /// One grid row. Every display property raises PropertyChanged so a bound row refreshes when
    /// Order, Name, Address, Model or the check state changes. Tag holds the device object and
    /// raises no notification.
    /// </summary>
    internal class ListInfo : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private bool m_IsChecked;
        public bool IsChecked
        {
            get { return m_IsChecked; }
            set { m_IsChecked = value; OnPropetyChanged("IsChecked"); }
        }

        private string m_Order;
        public string Order
        {
            get { return m_Order; }
            set { m_Order = value; OnPropetyChanged("Order"); }
        }

        private string m_Model;
        public string Model
        {
            get { return m_Model; }
            set { m_Model = value; OnPropetyChanged("Model"); }
        }

        private string m_Address;
        public string Address
        {
            get { return m_Address; }
            set { m_Address = value; OnPropetyChanged("Address"); }
        }

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; OnPropetyChanged("Name"); }
        }
        public _704SubDeviceInfo Tag { get; set; }

        private void OnPropetyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
