using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// Send-zone element of the UDP mode: target IP and port. PortOrigin is the port text as
    /// typed; Port follows it whenever the text is a number.
    /// </summary>
    public class UDPEndPointInput : UserControl
    {
        public static readonly DependencyProperty IPProperty
                = DependencyProperty.Register(
                    "IP",
                    typeof(string),
                    typeof(UDPEndPointInput),
                    new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string IP
        {
            get { return (string)GetValue(IPProperty); }
            set { SetValue(IPProperty, value); }
        }

        public static readonly DependencyProperty PortProperty
                = DependencyProperty.Register(
                    "Port",
                    typeof(int),
                    typeof(UDPEndPointInput),
                    new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        (obj, args) =>
                        {
                            UDPEndPointInput input = obj as UDPEndPointInput;
                            int port;
                            // The text is replaced only when it does not already say this port.
                            if (input != null && !(int.TryParse(input.m_PortText.Text, out port) && port == (int)args.NewValue))
                            {
                                input.m_PortText.Text = args.NewValue.ToString();
                            }
                        }));
        public int Port
        {
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }

        /// <summary>
        /// The port text as typed.
        /// </summary>
        public string PortOrigin
        {
            get { return m_PortText.Text; }
        }

        private TextBox m_IPText = new TextBox();
        private TextBox m_PortText = new TextBox();

        public UDPEndPointInput()
        {
            m_IPText.Width = 140;
            m_IPText.SetBinding(TextBox.TextProperty, new Binding("IP") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            m_PortText.Width = 80;
            m_PortText.Margin = new Thickness(10, 0, 0, 0);
            m_PortText.Text = Port.ToString();
            m_PortText.TextChanged += (sender, e) =>
            {
                int port;
                if (int.TryParse(m_PortText.Text, out port))
                {
                    Port = port;
                }
            };

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(new TextBlock() { Text = "IP:", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(m_IPText);
            panel.Children.Add(new TextBlock() { Text = "Port:", Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(m_PortText);
            Content = panel;
        }
    }
}
