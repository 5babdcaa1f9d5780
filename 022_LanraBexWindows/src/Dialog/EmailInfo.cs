/*
 * Holds an e-mail address and a name as a plain mutable pair; both properties read and write their
 * backing fields directly with no checks, so either value may be null or empty.
 */
using System.Resources;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using SyvoRo.Windows.Controls;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.Utility;
using LanraBex.DeviceAPI;
using LanraBex.Helper;
using SyvoRo.Data;

namespace LanraBex.Windows.Dialog
{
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
