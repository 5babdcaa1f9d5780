/*
 * Shows the settings of one virtual COM port as read from the server. The constructor sends a port
 * info request right away. The reply callback then writes the port name, baud rate, data bits,
 * parity and stop bits into dependency properties that the view can bind to. Until a successful
 * reply arrives, those properties keep their defaults of "" and 0.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// VirtualComStatusDialog.xaml 的交互逻辑
    /// </summary>
    public partial class VirtualComStatusDialog : BasePopupDialog
    {
        /// <summary>
        /// The number in com is sent as the port to query. Values of 0 or less skip the request
        /// entirely.
        /// </summary>
        public VirtualComStatusDialog(LanraBexServerTcpCommunication communication, int com)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("VirtualComStatusDialog.Header", this);
            GetVirtualComStatus(communication, com);
        }

        private void GetVirtualComStatus(LanraBexServerTcpCommunication communication, int com)
        {
            if (communication != null && com > 0)
            {
                LanraBexMessageBag msgBag = new LanraBexMessageBag((int)MessageType.VSP_GetPortInfo);
                msgBag.MessageData.Add(com);
                // The reply handler fills the properties, and the last argument is the timeout
                // passed to SendMessageBag.
                communication.SendMessageBag(msgBag, (comm, rndMsg, sndMsg) =>
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                    {
                        // Reply fields are read by position: 0 is the port number, 1 the baud
                        // rate, 2 the data bits, 3 the parity code and 4 the stop bits. For
                        // example, [3, 9600, 8, 2, 0] gives "COM3", 9600 and 8, then the localized
                        // EvenCheck text, and a Stopbit of 1.
                        this.ComName = "COM" + rndMsg.MessageData[0].ToString();
                        this.Baudrate = (int)rndMsg.MessageData[1];
                        this.Databit = (int)rndMsg.MessageData[2];
                        int paritytype = (int)rndMsg.MessageData[3];
                        Dictionary<int, string> parityList = InitParityList();
                        // A parity code outside 0 to 4 leaves Parity at its current value, which
                        // is "" on first load.
                        if (parityList.ContainsKey(paritytype))
                        {
                            this.Parity = parityList[paritytype];
                        }
                        int stopBit = (int)rndMsg.MessageData[4];
                        // A stop bit value of 0 is shown as 1, and every other value is shown as
                        // received.
                        if (stopBit == 0)
                        {
                            this.Stopbit = 1;
                        }
                        else
                        {
                            this.Stopbit = stopBit;
                        }
                    }
                    else
                    {
                        // On failure the localized message is joined with the text for the error
                        // code, and the fields keep their defaults.
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("VirtualComStatusDialog.GetLanraBexParametersFail", this) + Services.GetText(rndMsg.Head.ErrorCode));
                    }
                }, 100000);
            }
        }

        public string ComName
        {
            get { return (string)GetValue(ComNameProperty); }
            set { this.SetValue(ComNameProperty, value); }
        }
        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { this.SetValue(BaudrateProperty, value); }
        }
        public int Databit
        {
            get { return (int)GetValue(DatabitProperty); }
            set { this.SetValue(DatabitProperty, value); }
        }
        public string Parity
        {
            get { return (string)GetValue(ParityProperty); }
            set { this.SetValue(ParityProperty, value); }
        }
        public int Stopbit
        {
            get { return (int)GetValue(StopbitProperty); }
            set { this.SetValue(StopbitProperty, value); }
        }
        /// <summary>
        /// Registered dependency properties behind the five wrappers above. Their defaults ("" for
        /// text, 0 for numbers) are what the view shows before the reply arrives.
        /// </summary>
        public static readonly DependencyProperty ComNameProperty = DependencyProperty.Register(
            "ComName", typeof(string), typeof(VirtualComStatusDialog), new UIPropertyMetadata(""));
        public static readonly DependencyProperty BaudrateProperty = DependencyProperty.Register(
            "Baudrate", typeof(int), typeof(VirtualComStatusDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty DatabitProperty = DependencyProperty.Register(
            "Databit", typeof(int), typeof(VirtualComStatusDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty ParityProperty = DependencyProperty.Register(
            "Parity", typeof(string), typeof(VirtualComStatusDialog), new UIPropertyMetadata(""));
        public static readonly DependencyProperty StopbitProperty = DependencyProperty.Register(
            "Stopbit", typeof(int), typeof(VirtualComStatusDialog), new UIPropertyMetadata(0));


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.OK;
        }

        /// <summary>
        /// Maps parity codes 0 to 4 to localized names. A new dictionary is built on each
        /// successful reply.
        /// </summary>
        private Dictionary<int, string> InitParityList()
        {
            Dictionary<int, string> list = new Dictionary<int, string>()
            {
                {0, MultiLanguageHelper.GetMultiLanguage("Common.No")},
                {1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")}, 
                {2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")},
                {3, MultiLanguageHelper.GetMultiLanguage("Common.Mark")},
                {4, MultiLanguageHelper.GetMultiLanguage("Common.Spaces")}
            };

            return list;
        }
    }
}
