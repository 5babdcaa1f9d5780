/*
 * Wizard page that lists up to 16 sub-devices and lets the user add, edit and delete them. It
 * works on a List<_680SubDeviceInfo> handed in by the caller and changes that list in place. The
 * grid binds to a parallel ObservableCollection of ListInfo680 rows whose Tag points back at each
 * record. Add and Edit open _680SubDeviceInfoSettingPage with the addresses used by the other
 * records, and when that dialog returns Yes the row is added or refreshed. EnterPage builds the
 * rows once, and the Edit and Delete buttons follow how many rows are checked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using System.Collections.ObjectModel;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// SubDeviceSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _680SubDeviceSettingPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Null until the first EnterPage, so the button handlers depend on that call having
        /// happened.
        /// </summary>
        private ObservableCollection<ListInfo680> SubDeviceList
        {
            get { return (ObservableCollection<ListInfo680>)GetValue(SubDeviceListProperty); }
            set { SetValue(SubDeviceListProperty, value); }
        }

        private static readonly DependencyProperty SubDeviceListProperty =
            DependencyProperty.Register("SubDeviceList", typeof(ObservableCollection<ListInfo680>), typeof(_680SubDeviceSettingPage),
            new UIPropertyMetadata(null));

        public string WizardContentTitle
        {
            get;
            set;
        }

        private List<_680SubDeviceInfo> m_SubDeviceInfos;
        /// <summary>
        /// Keeps repeated EnterPage calls from building duplicate rows.
        /// </summary>
        private bool m_IsLoadData = false;

        public _680SubDeviceSettingPage(List<_680SubDeviceInfo> subDeviceInfos)
        {
            m_SubDeviceInfos = subDeviceInfos;
            InitializeComponent();
        }

        #region EventHandler

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // 16 matches the number of slots that _680SubDeviceInfos can encode.
            if (SubDeviceList.Count >= 16)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.16LinkageDevIsMax"));
                return;
            }
            // The new record joins the lists only if the dialog returns Yes; on Cancel it is
            // simply dropped.
            _680SubDeviceInfo devInfo = new _680SubDeviceInfo();
            // A new record is not in m_SubDeviceInfos yet, so every existing address counts as
            // taken.
            _680SubDeviceInfoSettingPage dia = new _680SubDeviceInfoSettingPage(devInfo, GetOccupiedAddress(devInfo));
            dia.Header = MultiLanguageHelper.GetMultiLanguage("Common.AddLinkageDev");
            dia.ShowDialog((s, r) =>
            {
                if (dia.DialogResult == DialogResult.Yes)
                {
                    AddSubDevice(devInfo);
                }
            }, false, false);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            ListInfo680 infoDisplay = null;
            // Only the first checked row is edited; CheckedChanged enables Edit only when exactly
            // one row is checked.
            foreach (var info in SubDeviceList)
            {
                if (info.IsChecked)
                {
                    infoDisplay = info;
                    break;
                }
            }
            if (infoDisplay != null)
            {
                // The dialog edits the Tag object itself, so ModifySubDevice only has to copy the
                // new values into the row.
                _680SubDeviceInfoSettingPage dg = new _680SubDeviceInfoSettingPage(infoDisplay.Tag, GetOccupiedAddress(infoDisplay.Tag));
                dg.Header = MultiLanguageHelper.GetMultiLanguage("Common.EditLinkageDev");
                dg.ShowDialog((obj, args) =>
                {
                    if (dg.DialogResult == DialogResult.Yes)
                    {
                        ModifySubDevice(infoDisplay);
                    }
                }, false, false);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConfirmDeleteLinkageDev"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.OKAndCancel, (result) =>
            {
                if (result == DialogResult.OK)
                {
                    // Checked rows are collected first because removing from SubDeviceList while
                    // enumerating it would throw.
                    List<ListInfo680> deleteList = new List<ListInfo680>();
                    foreach (var devInfo in SubDeviceList)
                    {
                        if (devInfo.IsChecked)
                        {
                            deleteList.Add(devInfo);
                        }
                    }
                    foreach (var devInfo in deleteList)
                    {
                        RemoveSubDevice(devInfo);
                    }
                    // Refreshes the buttons; with every checked row gone, Edit and Delete both
                    // become disabled.
                    CheckedChanged(null, null);
                }
            });
        }

        #endregion

        #region IWizardContent Members

        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadData)
            {
                SubDeviceList = new ObservableCollection<ListInfo680>();
                foreach (var devInfo in m_SubDeviceInfos)
                {
                    // isNew is false because the record is already in m_SubDeviceInfos, so only a
                    // row is created.
                    AddSubDevice(devInfo, false);
                }
                m_IsLoadData = true;
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            // Edits already live in m_SubDeviceInfos, so leaving the page needs no validation or
            // copying.
            return true;
        }


        private void AddSubDevice(_680SubDeviceInfo devInfo, bool isNew = true)
        {
            ListInfo680 listInfo = new ListInfo680();
            // Order is the 1-based row position; with 3 rows, the new row gets "4".
            listInfo.Order = (SubDeviceList.Count + 1).ToString();
            listInfo.Name = devInfo.Name;
            listInfo.Address = devInfo.Address.ToString();
            listInfo.Model = DeviceModelManager.Single.GetSubDeviceModelString(devInfo.ModelID);
            listInfo.Tag = devInfo;
            SubDeviceList.Add(listInfo);
            if (isNew)
            {
                // Only records coming from the add dialog are appended to the caller's list.
                m_SubDeviceInfos.Add(devInfo);
            }
        }

        private void ModifySubDevice(ListInfo680 listInfo)
        {
            _680SubDeviceInfo devInfo = listInfo.Tag;
            listInfo.Name = devInfo.Name;
            listInfo.Address = devInfo.Address.ToString();
            listInfo.Model = DeviceModelManager.Single.GetSubDeviceModelString(devInfo.ModelID);
        }

        private void RemoveSubDevice(ListInfo680 devInfo)
        {
            SubDeviceList.Remove(devInfo);
            // Removes by reference through Tag, which keeps both collections in step.
            m_SubDeviceInfos.Remove(devInfo.Tag);
            // Rows after the removed one move up, so all positions are renumbered; deleting row 2
            // of 3 turns the orders 1,3 into 1,2.
            for (int i = 0; i < SubDeviceList.Count; i++)
            {
                SubDeviceList[i].Order = (i + 1).ToString();
            }
        }
        #endregion

        private void CheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            if (cb != null)
            {
                // The sender's state is applied to every row, and an indeterminate state counts as
                // unchecked.
                SetCheckState(cb.IsChecked == true);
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

        /// <summary>
        /// Counting stops at 2 because only none, one or several matter: one enables Edit and
        /// Delete, several enable only Delete, and none enables neither.
        /// </summary>
        private void CheckedChanged(object sender, RoutedEventArgs e)
        {
            int count = 0;
            foreach (var info in SubDeviceList)
            {
                if (info.IsChecked)
                {
                    count++;
                    if (count > 1)
                    {
                        break;
                    }
                }
            }
            if (count > 0)
            {
                if (count == 1)
                {
                    btnEdit.IsEnabled = true;
                }
                else
                {
                    btnEdit.IsEnabled = false;
                }
                btnDelete.IsEnabled = true;
            }
            else
            {
                btnDelete.IsEnabled = false;
                btnEdit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Compares by reference, so the record being edited is left out and may keep its address;
        /// with null or a new record, every address is included.
        /// </summary>
        private List<int> GetOccupiedAddress(_680SubDeviceInfo info = null)
        {
            List<int> addressList = new List<int>();
            foreach (var subInfo in m_SubDeviceInfos)
            {
                if (subInfo != info)
                {
                    addressList.Add(subInfo.Address);
                }
            }
            return addressList;
        }

    }

    /// <summary>
    /// Row model for the grid; each setter raises PropertyChanged, so the bound view shows edits
    /// and renumbering without the collection being rebuilt.
    /// </summary>
    internal class ListInfo680 : System.ComponentModel.INotifyPropertyChanged
    {
        public bool IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                m_IsChecked = value;
                OnPropetyChanged("IsChecked");
            }
        }
        private bool m_IsChecked;

        public string Order
        {
            get { return m_Order; }
            set
            {
                m_Order = value;
                OnPropetyChanged("Order");
            }
        }
        private string m_Order;

        public string Model
        {
            get { return m_Model; }
            set
            {
                m_Model = value;
                OnPropetyChanged("Model");
            }
        }
        private string m_Model;

        public string Address
        {
            get { return m_Address; }
            set
            {
                m_Address = value;
                OnPropetyChanged("Address");
            }
        }
        private string m_Address;

        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                OnPropetyChanged("Name");
            }
        }
        private string m_Name;

        /// <summary>
        /// The underlying record, used to edit the record, to remove it and to exclude its own
        /// address.
        /// </summary>
        public _680SubDeviceInfo Tag
        {
            get;
            set;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropetyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
