/*
 * Holds an operator's user name and object identity as plain properties whose setters store values
 * without raising change notifications.
 */
using WelneTro;
using WelneTro.MessageCommonStruct;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows
{
    public class OperatorWrapper : BasePropertyChangedNotifier
    {
        private string userName = string.Empty;
        private UiObjectIdentity objectIdentity ;
        public string UserName { get { return userName; } set { userName = value; } }
        public UiObjectIdentity ObjectIdentity { get { return objectIdentity; } set { objectIdentity = value; } }
    }

}
