/*
 * Provides a base WPF user control that holds a server connection object and a server number. On
 * first load, if no connection object has been assigned, it copies one from the nearest ancestor
 * base control or dialog that has one. A value assigned before loading is kept.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WelneTro.UiObject;
using WelneTro.UiMessage;

namespace LanraBex.Windows
{
    public class BaseUserControl: UserControl
    {
        [Browsable(false)]
        public virtual UiServerTcpCommunication Communicator
        { get; set; }

        [Browsable(false)]
        public UiServerNO ServerNO
        { get; set; }


        public BaseUserControl()
        {
            ServerNO = UiServerNO.Empty;
            this.Loaded += new RoutedEventHandler(BaseUserControl_Loaded);
        }

        void BaseUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate instance works because delegates compare by target and
            // method, so the lookup runs only on the first Loaded event and not when the control
            // is reattached.
            this.Loaded -= new RoutedEventHandler(BaseUserControl_Loaded);
            Init();
        }

        public object[] ObjectDatas
        {
            get;
            set;
        }

        protected bool IsInitData
        {
            get;
            set;
        }

        protected bool IsInitingData
        {
            get;
            set;
        }

        private void Init()
        {
            if (Communicator == null)
            {
                // The loop stops at the tree root or once an ancestor supplies a non-null
                // connection; an ancestor whose own value is null is passed over.
                for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null && Communicator == null;
                    parent = VisualTreeHelper.GetParent(parent))
                {
                    if (parent is BaseUserControl)
                    {
                        BaseUserControl parentControl = parent as BaseUserControl;
                        Communicator = parentControl.Communicator;
                        continue;
                    }
                    if (parent is BasePopupDialogWithComm)
                    {
                        BasePopupDialogWithComm parentControl = parent as BasePopupDialogWithComm;
                        Communicator = parentControl.Communicator;
                        continue;
                    }
                }
            }
        }
    }
}
