using System.Resources;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using SyvoRo.Windows.Controls;
using WelneTro.Resource;
using WelneTro.UiMessage;
using WelneTro.UiMessageCommonStruct;
using WelneTro.UiMessageDeviceStruct;
using WelneTro.UiMessageWorkStationStruct;
using WelneTro.UiObject;
using WelneTro.Utility;
using WelneTro.Utility.Cryptography;
using LanraBex.DeviceAPI;
using LanraBex.Helper;
using LanraBex.Helper.Enum;
using SyvoRo.Data;
using SyvoRo.UiBusinessLogic;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// Recipient record for account mail: the address and a display name. Both fields are null
    /// until set.
    /// </summary>
    public class EmailInfo
    {
        private string email;
        private string name;

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

    }

}
