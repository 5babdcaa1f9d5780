/*
 * A popup dialog base that carries a TCP communicator and a server number, and hands that number
 * on to its nested controls. On the first Loaded event, the number is pushed to every
 * BaseUserControl found anywhere in the dialog's logical tree. The handler detaches itself, so
 * this happens once per dialog. If the number is empty, child controls keep whatever ServerNO they
 * already had.
 */
using System.Windows;
using WelneTro.UiObject;
using WelneTro.UiMessage;
using System.Windows.Controls;
using System.Collections.Generic;

namespace LanraBex.Windows
{
    /// <summary>
    /// 带通信功能的面板
    /// </summary>
    public class BasePopupDialogWithComm : BasePopupDialog
    {
        #region
        /// <summary>
        /// 通信
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public UiServerTcpCommunication Communicator { get; set; }
        /// <summary>
        /// 服务器编号
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public UiServerNO ServerNO { get; set; }

        /// <summary>
        /// Chains with UiServerNO.Empty, so no child is changed on Loaded unless ServerNO is set
        /// before the dialog loads.
        /// </summary>
        public BasePopupDialogWithComm() : this(UiServerNO.Empty)
        {

        }

        public BasePopupDialogWithComm(UiServerNO serverNO)
        {
            this.ServerNO = serverNO;
            // The push to children waits for Loaded, so a ServerNO set after construction is the
            // one used.
            this.Loaded += new RoutedEventHandler(BasePopupDialogWithComm_Loaded);
        }
        #endregion

        #region
        private void BasePopupDialogWithComm_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first makes the assignment run once even if the dialog loads again.
            // Removing with a new delegate works because delegates to the same method on the same
            // target compare equal.
            this.Loaded -= new RoutedEventHandler(BasePopupDialogWithComm_Loaded);
            if (!this.ServerNO.IsEmpty)
            {
                this.AssignServerNOToChildren(this, this.ServerNO);
            }
        }

        private void AssignServerNOToChildren(DependencyObject dependencyObject, UiServerNO serverNO)
        {
            if (dependencyObject != null)
            {
                BaseUserControl baseControl;
                System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(dependencyObject);
                foreach (var child in children)
                {
                    if (child is BaseUserControl)
                    {
                        baseControl = child as BaseUserControl;
                        baseControl.ServerNO = serverNO;
                    }
                    // Recursion also descends into BaseUserControl children, so nested controls
                    // get the number too. Children that are not DependencyObjects, such as plain
                    // strings, become null through the cast and are stopped by the null check.
                    this.AssignServerNOToChildren(child as DependencyObject, serverNO);
                }
            }
        }
        #endregion
    }
}
