/*
 * Searches the local network for devices, lists them in a data grid and offers per-device actions
 * through a right-click menu and drag-and-drop. A search swaps two static dictionaries keyed by
 * MAC: the grid shows the newest results, and rename events from DeviceSettingManager edit those
 * same objects in place. Each right-click builds a fresh context menu whose items carry the
 * selected device, or the list of selected devices, in their Tag, and the click handlers read that
 * Tag back. Restoring defaults walks the selection one device at a time through chained dialog
 * callbacks. Batch setting pumps the UI loop while it waits for optional remote-setting dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using LanraBex.DataTest;
using LanraBex.DeviceAPI;
using LanraBex.Message;
using System.Xml.Linq;
using LanraBex.Windows.Dialog;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// Interaction logic for SearchDeviceControl.xaml
    /// </summary>
    public partial class SearchDeviceControl : UserControl
    {

        /// <summary>
        /// Layer that holds the drag icon adorner; dgvDevice_MouseMove sets it and nulls it once
        /// DoDragDrop returns, so it is non-null only while a drag is under way.
        /// </summary>
        private AdornerLayer mAdornerLayer = null;
        
        /// <summary>
        /// Set after the first mouse move with the left button held, so one press starts at most
        /// one drag; cleared on the next move with the button released. dgvDevice_PreviewDragOver
        /// also reads it.
        /// </summary>
        private bool m_IsDrag = false;

        /// <summary>
        /// Static, so every instance shares it. btnSearch_Click assigns it the previous search's
        /// result set just before it builds the new one; until a second search it is the initial
        /// empty dictionary.
        /// </summary>
        public static Dictionary<string, BaseDeviceObject> s_DeviceObjectList = new Dictionary<string, BaseDeviceObject>();
        /// <summary>
        /// Results of the most recent search, keyed by MAC and shared by every instance. The grid's
        /// ItemsSource is a list of references to these same objects, so edits made through this
        /// dictionary reach the displayed items.
        /// </summary>
        private static Dictionary<string, BaseDeviceObject> m_LastDeviceObjectList = new Dictionary<string, BaseDeviceObject>();

        /// <summary>
        /// Raised with the inner expander's sender and args when it collapses, so a host can react.
        /// </summary>
        public event RoutedEventHandler Collapsed;

        /// <summary>
        /// Raised with the inner expander's sender and args when it expands.
        /// </summary>
        public event RoutedEventHandler Expanded;

        /// <summary>
        /// Hooks the grid's mouse and drag events and subscribes to device renames, so entries from
        /// the last search take on new names and IPs set elsewhere.
        /// </summary>
        public SearchDeviceControl()
        {
            this.InitializeComponent();
            this.dgvDevice.MouseMove += new MouseEventHandler(dgvDevice_MouseMove);
            this.dgvDevice.PreviewDragOver += new DragEventHandler(dgvDevice_PreviewDragOver);
            this.PreviewQueryContinueDrag += new QueryContinueDragEventHandler(SearchDeviceControl_PreviewQueryContinueDrag);
            this.dgvDevice.PreviewMouseRightButtonUp += new MouseButtonEventHandler(dgvDevice_PreviewMouseRightButtonUp);

            DeviceSettingManager.Singleton.DeviceNameChanged += new Action<string, string, string>(Singleton_DeviceNameChanged);
        }

        void Singleton_DeviceNameChanged(string mac, string ip, string newDeviceName)
        {
            BaseDeviceObject device = null;
            // Only devices in the latest search results are updated; a MAC that is not found is
            // ignored.
            if (m_LastDeviceObjectList.TryGetValue(mac, out device))
            {
                // BaseDeviceObject is a reference type (it is used with "as"), so this edits the
                // same object the grid list holds.
                device.IP = ip;
                device.Name = newDeviceName;
            }
        }

        void dgvDevice_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The menu is built later on the dispatcher, after this event returns; the
                // surrounding try covers only the queuing, not the menu building.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DataGridRow currentRow = dgvDevice.RowFromMousePos();
                        // The menu opens only when the pointer is over a row with an item and at
                        // least one row is selected; otherwise the right-click does nothing.
                        if (currentRow != null && currentRow.Item != null && this.dgvDevice.SelectedItems.Count > 0)
                        {
                            List<BaseDeviceObject> deviceList = new List<BaseDeviceObject>();
                            // Stays true only if every selected device shares the first selected
                            // device's ModelId: models 4098, 4098 keep it true, while 4098, 4099
                            // set it false and disable batch setting.
                            bool isModelDevice = true;
                            uint modelId = ((BaseDeviceObject)this.dgvDevice.SelectedItems[0]).ModelId;
                            foreach (var obj in this.dgvDevice.SelectedItems)
                            {
                                var device = obj as BaseDeviceObject;
                                // Selected items that are not BaseDeviceObject are skipped and
                                // left out of deviceList.
                                if (device != null)
                                {
                                    if (device.ModelId != modelId)
                                    {
                                        isModelDevice = false;
                                    }
                                    deviceList.Add(device);
                                }
                            }
                            ContextMenu currentContextMenu = new System.Windows.Controls.ContextMenu();
                            MenuItem settingMenuItem = new MenuItem();
                            settingMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Setting");
                            settingMenuItem.Click += new RoutedEventHandler(settingMenuItem_Click);
                            // Single-device setting needs exactly one device; its Tag then carries
                            // that device for settingMenuItem_Click, and with more than one
                            // selected the item is shown but disabled.
                            if (deviceList.Count != 1)
                            {
                                settingMenuItem.IsEnabled = false;
                            }
                            else
                            {
                                settingMenuItem.Tag = deviceList[0];
                            }
                            currentContextMenu.Items.Add(settingMenuItem);

                            MenuItem batchSettingMenuItem = new MenuItem();
                            batchSettingMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.BatchSetting");
                            // The whole selection travels in the Tag to
                            // batchSettingMenuItem_Click.
                            batchSettingMenuItem.Tag = deviceList;
                            batchSettingMenuItem.Click += new RoutedEventHandler(batchSettingMenuItem_Click);
                            if (!isModelDevice)
                            {
                                batchSettingMenuItem.IsEnabled = false;
                            }
                            // If any selected device is the C2000_M208 model, batch setting is
                            // hidden, not just disabled.
                            if (deviceList.Count > 0)
                            {
                                foreach (BaseDeviceObject device in deviceList)
                                {
                                    if (device.ModelId == (uint)DeviceModelName.C2000_M208)
                                    {
                                        batchSettingMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                                        break;
                                    }
                                }
                            }
                            currentContextMenu.Items.Add(batchSettingMenuItem);

                            MenuItem defaultSettingItem = new MenuItem();
                            defaultSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.DefaultSetting");
                            defaultSettingItem.Click += new RoutedEventHandler(defaultSettingItem_Click);
                            // Default setting has no count limit; every selected device is passed
                            // on in the Tag.
                            defaultSettingItem.Tag = deviceList;
                            currentContextMenu.Items.Add(defaultSettingItem);

                            MenuItem statusMenueItem = new MenuItem();
                            statusMenueItem.Header = MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.ViewStatus", this);
                            statusMenueItem.Click += new RoutedEventHandler(viewStatusMenuItem_Click);
                            if (deviceList.Count != 1)
                            {
                                statusMenueItem.IsEnabled = false;
                            }
                            else
                            {
                                statusMenueItem.Tag = deviceList[0];
                            }
                            currentContextMenu.Items.Add(statusMenueItem);

                            // Only the first selected device's model and version decide whether
                            // the password items appear; the other selected devices are not
                            // checked.
                            if (deviceList.Count > 0 && DeviceModelManager.Singleton.IsVerifyC2000Password((int)deviceList[0].ModelId, deviceList[0].Version))
                            {
                                MenuItem settingPasswordMenuItem = new MenuItem();
                                settingPasswordMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.SettingPassword");
                                // The Tag starts as the list and is replaced by the single device
                                // when exactly one is selected; settingPasswordMenuItem_Click
                                // reads it as a BaseDeviceObject.
                                settingPasswordMenuItem.Tag = deviceList;
                                settingPasswordMenuItem.Click += new RoutedEventHandler(settingPasswordMenuItem_Click);
                                if (deviceList.Count != 1)
                                {
                                    settingPasswordMenuItem.IsEnabled = false;
                                }
                                else
                                {
                                    settingPasswordMenuItem.Tag = deviceList[0];
                                }
                                currentContextMenu.Items.Add(settingPasswordMenuItem);

                                MenuItem clearPasswordMenuItem = new MenuItem();
                                clearPasswordMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.ClearPassword");
                                // The handler uses the captured deviceList and clears only the
                                // first device's password, by MAC; it does not read the item's
                                // Tag.
                                clearPasswordMenuItem.Click += new RoutedEventHandler((obj, args) =>
                                    {
                                        if (deviceList.Count > 0)
                                        {
                                            var dialog = new ClearPasswrodDialog(deviceList[0].MAC);
                                            dialog.ShowDialog();
                                        }
                                    });
                                clearPasswordMenuItem.Tag = deviceList;
                                currentContextMenu.Items.Add(clearPasswordMenuItem);
                            }
                            //预置命令配置
                            if ( deviceList.Count >0 )
                            {
                                // The preset-command item depends only on the first selected
                                // device: its ModelId must be in the list below, which includes
                                // the range 4354 to 4361.
                                BaseDeviceObject device = deviceList[0];
                                if ( device.ModelId == 4098 ||
                                     device.ModelId == 4099 ||
                                     device.ModelId == 4100 ||
                                     device.ModelId == 4681 ||
                                     device.ModelId == 4688 ||
                                     device.ModelId == 4689 ||
                                     device.ModelId == 4377 ||
                                     device.ModelId == 4611 ||
                                     device.ModelId == 4612 ||
                                     device.ModelId == 4378 ||
                                     device.ModelId == 553 ||
                                     device.ModelId == 554 ||
                                     (device.ModelId >= 4354 && device.ModelId <= 4361)
                                     )
                                {
                                    // Model 4357 shows the item only when VersionCompare("4.1",
                                    // device.Version) returns true; every other listed model skips
                                    // the version check.
                                    if (device.ModelId != 4357 ||
                                        (device.ModelId == 4357 && (DeviceSettingManager.Singleton.VersionCompare("4.1", device.Version)))
                                        )
                                    {
                                        MenuItem preSetCommandMenuItem = new MenuItem();
                                        preSetCommandMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("预置命令配置");
                                        preSetCommandMenuItem.Click += new RoutedEventHandler((obj, args) =>
                                        {
                                            
                                            if (device.ModelId == 4377 ||
                                                device.ModelId == 4611 ||
                                                device.ModelId == 4612 ||
                                                device.ModelId == 4378 ||
                                                device.ModelId == 553 ||
                                                device.ModelId == 554 ||
                                                ((device.ModelId >= 4098 && device.ModelId <= 4100) || (device.ModelId >= 4354 && device.ModelId <= 4361))
                                                )
                                            {
                                                if (device.ModelId == 4098)
                                                {
                                                    if (DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", device.Version))
                                                    {
                                                        PresetCommandDialogV2 dialog = new PresetCommandDialogV2(device);
                                                        dialog.ShowDialog();
                                                    }
                                                    else
                                                    {
                                                        PresetCommandDialog dialog = new PresetCommandDialog(device);
                                                        dialog.ShowDialog();
                                                    }
                                                    
                                                }
                                                else
                                                {
                                                    PresetCommandDialogV2 dialog = new PresetCommandDialogV2(device);
                                                    dialog.ShowDialog();
                                                }
                                            }
                                            else
                                            {
                                                PresetCommandDialog dialog = new PresetCommandDialog(device);
                                                dialog.ShowDialog();
                                            }
                                        });
                                        preSetCommandMenuItem.Tag = deviceList;
                                        currentContextMenu.Items.Add(preSetCommandMenuItem);
                                    }
                                }
                            }



                            // The new menu opens at the mouse point, relative to the grid.
                            currentContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                            currentContextMenu.PlacementTarget = this.dgvDevice;
                            currentContextMenu.IsOpen = true;
                        }
                    }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts the default-setting chain at index 0 over every selected device; the finished
        /// message appears only if the chain reports true.
        /// </summary>
        void defaultSettingItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            if (senderMenuItem != null && senderMenuItem.Tag != null)
            {
                List<BaseDeviceObject> deviceList = senderMenuItem.Tag as List<BaseDeviceObject>;
                if (deviceList != null && deviceList.Count > 0)
                {
                    int index = 0;
                    DefaultSetting(index, deviceList, new Action<bool>((bool result) =>
                    {
                        if (result)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.DefaultSettingFinished", this));
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Processes deviceList[index] and recurses through callbacks, so devices are handled
        /// strictly one after another, each only after the previous one's dialogs close. The action
        /// gets true once index passes the end and false whenever the user stops. Example with
        /// three devices where the second fails and the user continues: index runs 0, 1, 2, 3, and
        /// action(true) fires.
        /// </summary>
        private void DefaultSetting(int index, List<BaseDeviceObject> deviceList, Action<bool> action)
        {
            // Base case: an empty list or an index past the end counts as completion.
            if (deviceList.Count <= index)
            {
                if (action != null)
                {
                    action.Invoke(true);
                }
                return;
            }
            // Each device is confirmed on its own; answering No stops the chain with false.
            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.DefaultSettingConfirm", this),
                MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.YesNO, new UiMessageBox.OKAndCanelEvenTreatment(
                    (dlgState) =>
                    {
                        if (dlgState == DialogResult.Yes)
                        {
                            // Read before the callback increments index, so the messages below
                            // name the device that failed.
                            var deviceItem = deviceList[index];
                            DefaultSettingManager.Single.DeviceDefaultSetting(deviceItem.MAC,
                                new Action<bool, string>((result, errorMsg) =>
                                    {
                                        if (!result)
                                        {
                                            // index is captured by the lambdas; incrementing it
                                            // here moves the chain to the next device.
                                            index++;
                                            // With devices still left, the user chooses whether to
                                            // continue after a failure (Yes) or stop with false
                                            // (No).
                                            if (deviceList.Count > index)
                                            {
                                                string promptMesasge = string.Format(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.DefaultSettingFailedTip", this), deviceItem.MAC, errorMsg);
                                                string title = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
                                                UiMessageBox.ShowDialog(promptMesasge, title, UiMessageButtons.YesNO, new UiMessageBox.OKAndCanelEvenTreatment(
                                                 (dialogResult) =>
                                                     {
                                                         if (dialogResult == DialogResult.Yes)
                                                         {
                                                             DefaultSetting(index, deviceList, action);
                                                         }
                                                         else
                                                         {
                                                             if (action != null)
                                                             {
                                                                 action.Invoke(false);
                                                             }
                                                         }
                                                     }));
                                            }
                                            else
                                            {
                                                // A failure on the last device shows the error, and
                                                // after it is dismissed the chain reports false.
                                                string promptMesasge = string.Format(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.DefaultSettingFailed", this), deviceItem.MAC, errorMsg);
                                                UiMessageBox.ShowDialog(promptMesasge, new UiMessageBox.OKAndCanelEvenTreatment(
                                                 (dialogResult) =>
                                                 {
                                                     if (action != null)
                                                     {
                                                         action.Invoke(false);
                                                     }
                                                 }));
                                            }
                                        }
                                        else
                                        {
                                            // On success, go straight to the next device, which
                                            // starts with its own confirmation.
                                            index++;
                                            DefaultSetting(index, deviceList, action);
                                        }
                                    }));
                        }
                        else
                        {
                            if (action != null)
                            {
                                action.Invoke(false);
                            }
                        }
                    }));
        }

        /// <summary>
        /// Opens a status window for one device with a page for each COM entry in its status info;
        /// a null status shows an error instead.
        /// </summary>
        void viewStatusMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            if (senderMenuItem != null && senderMenuItem.Tag != null)
            {

                BaseDeviceObject device = senderMenuItem.Tag as BaseDeviceObject;
                if (device != null)
                {
                    var deviceInfo = DeviceStatusManager.Singleton.GetDeviceStatusInfo(device.MAC);
                    if (deviceInfo != null)
                    {
                        BaseStatusWindow window = new BaseStatusWindow(deviceInfo);
                        DeviceModelConfigInfo info = DeviceModelManager.Singleton.GetModelConfig((int)deviceInfo.ModelId);
                        bool isCheckCom= DeviceModelManager.Singleton.IsSettingComCode((int)deviceInfo.ModelId, deviceInfo.Version);
                        foreach (LanraBex.Entity.ComParameters comItem in deviceInfo.ComList)
                        {
                            // The title key is built from ComIndex + 1, so ComIndex 0 gives
                            // "Common.Com1". A model-specific ComTextList entry under key 1
                            // replaces it, and the localized status suffix is appended either way.
                            string title = MultiLanguageHelper.GetMultiLanguage("Common.Com" + Convert.ToString(comItem.ComIndex + 1));
                            if (info!=null&&info.ComTextList!=null && info.ComTextList.Count>0&& info.ComTextList.ContainsKey(comItem.ComIndex + 1))
                            {
                                title = info.ComTextList[comItem.ComIndex + 1];
                            }
                            title += MultiLanguageHelper.GetMultiLanguage("Common.Status");
                            GeneralDeviceComInfoPage stageOne = new GeneralDeviceComInfoPage(deviceInfo, true, false)
                             {
                                 WizardContentTitle = title
                             };
                            // The COM code field is shown on each page only when the model and
                            // version support COM code setting.
                            if (isCheckCom)
                            {
                                stageOne.ComCodeVisibility = System.Windows.Visibility.Visible;
                            }
                            
                            window.AddContentControl(stageOne);

                        }
                        window.ShowDialog();
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.CannotGetDeviceStatus", this));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the device's detail info first and opens the password dialog with that info's MAC;
        /// if detail info is null, nothing is shown.
        /// </summary>
        void settingPasswordMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            if (senderMenuItem != null && senderMenuItem.Tag != null)
            {
                BaseDeviceObject device = senderMenuItem.Tag as BaseDeviceObject;
                if (device != null)
                {
                    var deviceInfo = DeviceSettingManager.Singleton.GetDeviceDetailInfo(device.MAC);
                    if (deviceInfo != null)
                    {
                        SettingC2000PasswordDialog dialog = new SettingC2000PasswordDialog(deviceInfo.MAC);
                        dialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Gathers detail info for each selected device in order, then opens one batch window with
        /// whatever was gathered, or shows a message if nothing was.
        /// </summary>
        void batchSettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            if (senderMenuItem != null && senderMenuItem.Tag != null)
            {
                List<BaseDeviceObject> deviceList = senderMenuItem.Tag as List<BaseDeviceObject>;
                if (deviceList != null && deviceList.Count > 0)
                {
                    List<BaseDeviceObject> tempDeviceList = new List<BaseDeviceObject>();
                    int index = 0;
                    int preIndex = -1;
                    // index advances only when a device is finished. preIndex keeps a device that
                    // is waiting on a remote-setting dialog from being handled again while the
                    // loop spins.
                    while (index < deviceList.Count)
                    {
                        if (index != preIndex)
                        {
                            var currentDevice = deviceList[index];
                            preIndex = index;
                            var device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(currentDevice.MAC);
                            if (device != null)
                            {
                                tempDeviceList.Add(device);
                                index++;
                            }
                            else
                            {
                                // When detail info can't be read, the device is skipped unless
                                // remote setting is switched on, in which case the user is asked
                                // for a remote address.
                                if (SystemSettingDialog.s_IsOpenRemoteSetting)
                                {
                                    RemoteSettingDialog dialog = new RemoteSettingDialog();
                                    string title = MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.RemoteSetting", this);
                                    if (!string.IsNullOrEmpty(currentDevice.Name))
                                    {
                                        // The dialog header is prefixed with the device name in
                                        // brackets, or the MAC if the name is empty.
                                        title = "[" + currentDevice.Name + "]" + title;
                                    }
                                    else
                                    {
                                        title = "[" + currentDevice.MAC + "]" + title;
                                    }
                                    
                                    dialog.Header = title;
                                    dialog.ShowDialog(new EventHandler<UiWindowStateChangedEventArgs>((sender1, args) =>
                                    {
                                        // On OK, detail info is read again, now through the remote
                                        // address, and the device is marked for remote setting
                                        // before it is added; CloseRemoteSetting runs afterwards
                                        // whether or not the read worked.
                                        if (dialog.DialogResult == DialogResult.OK)
                                        {
                                            device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(currentDevice.MAC);
                                            if (device != null)
                                            {
                                                device.IsRemoteSetting = true;
                                                device.RemoteIP = dialog.GetRemoteIP();
                                                device.RemotePort = dialog.GetRemotePort();
                                                tempDeviceList.Add(device);

                                            }
                                            DeviceSettingManager.Singleton.CloseRemoteSetting();
                                        }
                                        // Runs on any dialog result, so cancelling skips the
                                        // device, and it frees the loop to go on.
                                        index++;
                                    }));
                                }
                                else
                                {
                                    index++;
                                }
                            }
                        }
                        // Pumps UI messages so the remote dialog can run and its callback can
                        // increment index; without this the loop would never advance past a
                        // waiting device.
                        WelneTro.UiApplication.DoEvents();
                    }
                    if (tempDeviceList.Count > 0)
                    {
                        BaseBatchComSettingWindow window = new BaseBatchComSettingWindow(tempDeviceList);
                        window.ShowDialog();
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.UnableGetDevice", this));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the settings window for one device: C2000_M208 gets its own window and other
        /// models get the COM setting window. If detail info can't be read, an error is shown.
        /// </summary>
        void settingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            if (senderMenuItem != null && senderMenuItem.Tag != null)
            {
                BaseDeviceObject device = senderMenuItem.Tag as BaseDeviceObject;
                if (device != null)
                {
                    var deviceInfo = DeviceSettingManager.Singleton.GetDeviceDetailInfo(device.MAC);
                    if (deviceInfo == null)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SearchDeviceControl.UnableGetDevice", this));
                        return;
                    }
                    if (deviceInfo.ModelId == (uint)DeviceModelName.C2000_M208)
                    {
                        BaseM208SettingWindow window = new BaseM208SettingWindow(deviceInfo);
                        window.ShowDialog();
                    }
                    else
                    {
                        BaseComSettingWindow window = new BaseComSettingWindow(deviceInfo);
                        window.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// During a drag this asks the adorner layer to refresh on each drag query; outside a drag
        /// mAdornerLayer is null and nothing happens.
        /// </summary>
        private void SearchDeviceControl_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (mAdornerLayer != null)
            {
                mAdornerLayer.Update();
            }
        }

        /// <summary>
        /// The Move effect is forced only for drags this control started; otherwise the effects are
        /// left as they came.
        /// </summary>
        void dgvDevice_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (m_IsDrag)
            {
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Starts a drag of the row under the pointer on the first move with the left button held.
        /// </summary>
        void dgvDevice_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                m_IsDrag = false;
                return;
            }
            if (m_IsDrag) return;
            Point point = e.GetPosition(this as IInputElement);
            // The hit test uses the point relative to the whole control, and the enclosing
            // DataGridRow is then found from the visual that was hit.
            HitTestResult result = VisualTreeHelper.HitTest(this, point);
            if (result == null)
            {
                return;
            }
            DataGridRow row = Utils.FindVisualParent<DataGridRow>(result.VisualHit);
            if (row != null && row.DataContext != null)
            {
                Image dragImage = new Image();
                // The drag icon is a 32 by 32 image loaded from Image\TreeIcons\Device.png under
                // the application base directory; its Tag holds the row's data item.
                BitmapImage bitmap = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Image\\TreeIcons\\Device.png"));
                dragImage.Source = bitmap;
                dragImage.Tag = row.DataContext;
                dragImage.Width = 32;
                dragImage.Height = 32;
                DragDropAdorner adorner = new DragDropAdorner(dragImage, this);
                mAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                mAdornerLayer.Add(adorner);
                DataObject data = new DataObject(row.DataContext);
                // DoDragDrop blocks until the drop or cancel, so the adorner is removed as soon as
                // the drag ends.
                System.Windows.DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                if (mAdornerLayer != null)
                {
                    mAdornerLayer.Remove(adorner);
                    mAdornerLayer = null;
                }
            }
            // Set even when no row was hit, so further moves with the button still held do not try
            // again until it is released.
            m_IsDrag = true;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The result list is expanded, and any remote setting is closed, before the search
            // runs.
            this.expander.IsExpanded = true;
            DeviceSettingManager.Singleton.CloseRemoteSetting();
            LanraBex.DeviceAPI.DEVICEINFO[] device = new DEVICEINFO[300];
            int length = 0;
            // The search runs under the shared C2000API lock; it fills at most 300 entries and
            // returns how many it found.
            lock (C2000API.s_C2000APILock)
            {
                length = C2000API.SearchDevice(device, 300, 1000);
            }
            // The previous results become s_DeviceObjectList and a new dictionary collects this
            // search, so a search that finds nothing leaves the grid empty.
            s_DeviceObjectList = m_LastDeviceObjectList;
            m_LastDeviceObjectList = new Dictionary<string, BaseDeviceObject>();
            if (length > 0)
            {
                for (int index = 0; index < length; index++)
                {
                    // Entries the converter can't turn into a device object (null result) are
                    // skipped.
                    var tempDeviceObject = DeviceConvertor.DeviceInfoToDeviceObject(device[index]);
                    if (tempDeviceObject != null)
                    {
                        if (string.IsNullOrEmpty(tempDeviceObject.Name))
                        {
                            // A device that reports no name gets the name stored for its MAC in
                            // DeviceSettingManager.
                            tempDeviceObject.Name = DeviceSettingManager.Singleton.GetDeviceName(tempDeviceObject.MAC);
                        }
                        // A MAC that appears twice keeps the later entry.
                        if (m_LastDeviceObjectList.ContainsKey(tempDeviceObject.MAC))
                        {
                            m_LastDeviceObjectList[tempDeviceObject.MAC] = tempDeviceObject;
                        }
                        else
                        {
                            m_LastDeviceObjectList.Add(tempDeviceObject.MAC, tempDeviceObject);
                        }
                    }
                }
            }
            // The grid gets a new list built from the dictionary's values; later additions to the
            // dictionary don't show, but edits to these objects do.
            this.dgvDevice.ItemsSource = m_LastDeviceObjectList.Values.ToList();
        }

        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (this.Collapsed != null)
            {
                this.Collapsed(sender, e);
            }
        }

        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (this.Expanded != null)
            {
                this.Expanded(sender, e);
            }
        }

        /// <summary>
        /// Opens the standalone batch setting dialog, independent of the grid selection.
        /// </summary>
        private void btnBatchSetting_Click(object sender, RoutedEventArgs e)
        {
            BatchSettingDeviceDialog dialog = new BatchSettingDeviceDialog();
            dialog.ShowDialog();
        }
    }
}
