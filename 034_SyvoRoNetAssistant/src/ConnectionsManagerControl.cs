using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// Lists the live connections; the button closes the selected one.
    /// </summary>
    public class ConnectionsManagerControl : UserControl
    {
        public static readonly DependencyProperty ConnectionListProperty
                = DependencyProperty.Register(
                    "ConnectionList",
                    typeof(ObservableCollection<ConnectInfo>),
                    typeof(ConnectionsManagerControl),
                    new UIPropertyMetadata(null));
        public ObservableCollection<ConnectInfo> ConnectionList
        {
            get { return (ObservableCollection<ConnectInfo>)GetValue(ConnectionListProperty); }
            set { SetValue(ConnectionListProperty, value); }
        }

        private ListBox m_List = new ListBox();

        public ConnectionsManagerControl()
        {
            m_List.DisplayMemberPath = "Desc";
            m_List.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ConnectionList") { Source = this });

            Button disconnect = new Button();
            disconnect.Content = "Disconnect";
            disconnect.Click += (sender, e) =>
            {
                ConnectInfo info = m_List.SelectedItem as ConnectInfo;
                if (info != null)
                {
                    // The owner removes it from the list on DisConnected.
                    info.Dispose();
                }
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(disconnect, Dock.Bottom);
            panel.Children.Add(disconnect);
            panel.Children.Add(m_List);
            Content = panel;
        }
    }
}
