using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// Send-zone element of the TCP modes: picks the connection to send to (index 0 of the list
    /// is "all connections"), with a button that opens the connection management.
    /// </summary>
    public class ConnectionsSelector : UserControl
    {
        public static readonly DependencyProperty ConnectionListProperty
                = DependencyProperty.Register(
                    "ConnectionList",
                    typeof(ObservableCollection<ConnectInfo>),
                    typeof(ConnectionsSelector),
                    new UIPropertyMetadata(null));
        public ObservableCollection<ConnectInfo> ConnectionList
        {
            get { return (ObservableCollection<ConnectInfo>)GetValue(ConnectionListProperty); }
            set { SetValue(ConnectionListProperty, value); }
        }

        public static readonly DependencyProperty SelectedConnectionProperty
                = DependencyProperty.Register(
                    "SelectedConnection",
                    typeof(ConnectInfo),
                    typeof(ConnectionsSelector),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public ConnectInfo SelectedConnection
        {
            get { return (ConnectInfo)GetValue(SelectedConnectionProperty); }
            set { SetValue(SelectedConnectionProperty, value); }
        }

        /// <summary>
        /// Called by the manage button.
        /// </summary>
        public Action ManageConnections { get; set; }

        public ConnectionsSelector()
        {
            ComboBox combo = new ComboBox();
            combo.DisplayMemberPath = "Desc";
            combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ConnectionList") { Source = this });
            combo.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedConnection") { Source = this, Mode = BindingMode.TwoWay });

            Button manage = new Button();
            manage.Content = "...";
            manage.Margin = new Thickness(5, 0, 0, 0);
            manage.Click += (sender, e) =>
            {
                if (ManageConnections != null)
                {
                    ManageConnections();
                }
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(manage, Dock.Right);
            panel.Children.Add(manage);
            panel.Children.Add(combo);
            Content = panel;
        }
    }
}
