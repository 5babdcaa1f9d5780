/*
 * Shows a boolean point as an on or off image and toggles it with a button. PointValue holds the
 * state, and its change callback loads the matching image into DigitalImage. The button writes the
 * inverse of PointValue through DevicePointControlManager and updates PointValue only when the
 * write succeeds, so the image follows the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// DigitalDevicePointDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DigitalDevicePointDialog : BasePopupDialog
    {        
        private Device m_CurrentDevice;
        private DevicePointModel m_CurrentDevicePoint;
        private BaseDeviceCommunication m_Communication;

        public DigitalDevicePointDialog(Device device, DevicePointModel devicePoint, BaseDeviceCommunication communication)
        {
            InitializeComponent();
            this.m_CurrentDevice = device;
            this.m_CurrentDevicePoint = devicePoint;
            this.m_Communication = communication;

            // The off image is loaded here because PointValue defaults to false and a dependency
            // property callback fires only on a change, so a stored false value would otherwise
            // leave no image. A missing file leaves DigitalImage null, and load errors go to
            // TestHelper.OutputMsg.
            try
            {
                string displayImageFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\Setting\off.png");
                if (System.IO.File.Exists(displayImageFile))
                {
                    BitmapImage imageOff = new BitmapImage(new Uri(displayImageFile));
                    DigitalImage = imageOff;
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }

            if (devicePoint != null)
            {
                // The stored string goes through Convert.ToBoolean, which accepts "True" or
                // "False" in any letter case and maps null to false.
                this.PointValue = Convert.ToBoolean(devicePoint.DevicePointValue);
            }
        }      

        /// <summary>
        /// PointValue 依赖属性
        /// </summary>
        public static readonly DependencyProperty PointValueProperty =
            DependencyProperty.Register("PointValue", typeof(bool), typeof(DigitalDevicePointDialog),
                new UIPropertyMetadata(false, new PropertyChangedCallback(
                    (obj, args) =>
                    {
                        var dialog = obj as DigitalDevicePointDialog;
                        if (dialog != null)
                        {
                            // Image loading runs synchronously on the application dispatcher; if
                            // the matching file is missing, the previous image stays.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                try
                                {
                                    string displayImageFile = "";
                                    if (dialog.PointValue)
                                    {
                                        displayImageFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\Setting\on.png");
                                    }
                                    else
                                    {
                                        displayImageFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\Setting\off.png");
                                    }
                                    if (System.IO.File.Exists(displayImageFile))
                                    {
                                        BitmapImage imageOff = new BitmapImage(new Uri(displayImageFile));
                                        dialog.DigitalImage = imageOff;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TestHelper.OutputMsg(ex.ToString(), true);
                                }
                            }));
                        }
                    })));
        
        public bool PointValue
        {
            get { return (bool)GetValue(PointValueProperty); }
            set { SetValue(PointValueProperty, value); }
        }

        /// <summary>
        /// DigitalImage 依赖属性
        /// </summary>
        public static readonly DependencyProperty DigitalImageProperty =
            DependencyProperty.Register("DigitalImage", typeof(BitmapImage), typeof(DigitalDevicePointDialog),
                new UIPropertyMetadata(null));

        public BitmapImage DigitalImage
        {
            get { return (BitmapImage)GetValue(DigitalImageProperty); }
            set { SetValue(DigitalImageProperty, value); }
        }

        /// <summary>
        /// 按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The inverse of the current state is sent as 0 or 1. PointValue is changed only once
            // the write succeeds, so the image follows the written state.
            int value = Convert.ToInt32(!this.PointValue);
            object devicePointValue = value;
            DevicePointControlManager.Single.SetDevicePointValue(this.m_Communication, this.m_CurrentDevice, this.m_CurrentDevicePoint, devicePointValue, (result) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!result)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ControlPointValueFailed"));
                    }
                    else
                    {
                        // Setting PointValue here triggers the change callback, which swaps the
                        // image. For example, a true point sends 0 and shows the off image on
                        // success. On failure the message is shown, and state and image stay as
                        // they were.
                        this.PointValue = value != 0;
                    }
                }));
            });
        }
    }
}
