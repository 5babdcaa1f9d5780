/*
 * Popup dialog that hosts an AddDeviceCtrl for the given tree node, with an optional existing
 * device passed to the control. It uses a localized header and hands its finish step to the
 * control.
 */
using WelneTro.Utility.MultiLanguage;
using WelneTro.TreeView.Tree;
using LanraBex.Entity;

namespace LanraBex.Windows.Dialog
{
    public class AddDeviceDialog:BaseSetPopupDialog
    {
        AddDeviceCtrl m_AddDeviceCtrl;

        public AddDeviceDialog(UiTreeListNode parentNode)
            :base()
        {

            Header = MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.Header", typeof(AddDeviceCtrl));
            m_AddDeviceCtrl = new AddDeviceCtrl(parentNode);
            SetContentControl(m_AddDeviceCtrl);
        }

        public AddDeviceDialog(UiTreeListNode parentNode,BaseDeviceObject device)
            : base()
        {

            Header = MultiLanguageHelper.GetMultiLanguage("AddDeviceCtrl.Header", typeof(AddDeviceCtrl));
            m_AddDeviceCtrl = new AddDeviceCtrl(parentNode,device);
            SetContentControl(m_AddDeviceCtrl);
        }

        public override bool Finished()
        {
            // The dialog's Finished result is whatever AddDevice returns, so a false result from
            // the control is passed on as false.
            return m_AddDeviceCtrl.AddDevice();
        }
    }
}
