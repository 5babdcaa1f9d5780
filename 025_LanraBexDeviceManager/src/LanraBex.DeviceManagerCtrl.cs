/*
 * Edits the name of a device group, either renaming an existing BaseNameObject passed to the
 * constructor or building a new one. ProDeviceGroupFinished rejects a blank name with a localized
 * message box and otherwise applies the trimmed name, leaving the result in CurrentDeviceGroup.
 */
using System;
using System.Windows.Controls;
using LanraBex.Windows;
using LanraBex.Entity;
using LanraBex.Tree;
using WelneTro.Utility.MultiLanguage;
namespace LanraBex.DeviceManager
{
    /// <summary>
    /// DeviceGroupManagerCtrl.xaml
    /// </summary>
    public partial class DeviceGroupManagerCtrl : UserControl
    {
        public BaseNameObject CurrentDeviceGroup { set; get; }

        /// <summary>
        /// Selects rename versus create in ProDeviceGroupFinished; only the constructor taking an
        /// object sets it.
        /// </summary>
        private bool m_IsEdit = false;

        public DeviceGroupManagerCtrl()
        {
            InitializeComponent();
        }

        public DeviceGroupManagerCtrl(BaseNameObject obj)
        {
            InitializeComponent();
            m_IsEdit = true;
            this.txtDeviceGroupName.Text = obj.Name;
            CurrentDeviceGroup = obj;
        }

        public bool ProDeviceGroupFinished()
        {
            // Whitespace-only input also fails here, and CurrentDeviceGroup is left untouched.
            if (this.txtDeviceGroupName.Text.Trim() == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceGroupManagerCtrl.DeviceGroupNameNotNull", this), null);
                return false;
            }
            if (m_IsEdit)
            {
                CurrentDeviceGroup.Name = txtDeviceGroupName.Text.Trim();
            }
            else
            {                
                Random ran = new Random();
                CurrentDeviceGroup = new BaseNameObject();
                // The key joins three decimal strings without separators: the name's hash, the
                // hash of the current time text and a random number, for example -12, 345 and 678
                // giving -12345678.
                CurrentDeviceGroup.Key = txtDeviceGroupName.Text.Trim().GetHashCode().ToString() + DateTime.Now.ToString().GetHashCode().ToString()+ran.Next().ToString();
                CurrentDeviceGroup.ObjectClassID = ClassID.BaseDeviceObject;
                CurrentDeviceGroup.Name = txtDeviceGroupName.Text.Trim();

            }
            return true;
        }

    }
}
