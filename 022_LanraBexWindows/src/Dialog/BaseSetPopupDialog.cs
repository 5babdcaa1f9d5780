/*
 * Builds a 500 by 400 popup whose body is a two-row grid: a rounded border hosting caller-supplied
 * content above a right-aligned row of localized OK and Cancel buttons. Each button consults the
 * overridable Finished or Canceled check and sets the dialog result only when that check returns
 * true, so subclasses can keep the dialog open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using WelneTro.Utility.MultiLanguage;
namespace LanraBex.Windows.Dialog
{
    public class BaseSetPopupDialog : BasePopupDialog
    {
        public BaseSetPopupDialog()
        {
            this.Init();
        }

         private void Init()
        {
            this.Width = 500;
            this.Height = 400;

            Border border = new Border();

            Grid grid = new Grid();

            // The first row takes the leftover height while the Auto row sizes to the buttons, so
            // the content grows with the window.
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            border.Child = grid;

            // Kept in a field so SetContentControl can place or swap the content after
            // construction.
            m_mainBorder = new Border();
            m_mainBorder.CornerRadius = new CornerRadius(5);
            Grid.SetRow(m_mainBorder,0);
            grid.Children.Add(m_mainBorder);

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            panel.Margin = new Thickness(0,5,0,2);

            Grid.SetRow(panel,1);
            grid.Children.Add(panel);

            Button btn = new Button();
            btn.Content = MultiLanguageHelper.GetMultiLanguage("Common.OK");
            btn.Click +=new System.Windows.RoutedEventHandler(btnOK_Click);
            panel.Children.Add(btn);


            btn = new Button();
            btn.Content = MultiLanguageHelper.GetMultiLanguage("Common.Cancel");
           
            btn.Click +=new System.Windows.RoutedEventHandler(btnCancel_Click);
            btn.Margin = new Thickness(5, 0, 0, 0);
            panel.Children.Add(btn);


           
            this.Content = border;
          
        }

        private Border m_mainBorder;
        private UIElement m_mainControl;
        public void SetContentControl(UIElement ctrl)
        {
            // Replaces any earlier content; a null control leaves the border empty.
            m_mainControl = ctrl;
            if (m_mainBorder != null)
            {
                m_mainBorder.Child = m_mainControl;
            }
        }

        private void btnCancel_Click(object sender,RoutedEventArgs e)
        { 
            if( Canceled())
                this.DialogResult = DialogResult.Cancel;
        }

        private void btnOK_Click(object sender,RoutedEventArgs e)
        {
            if( Finished() )
                this.DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Returning false leaves the dialog open with no result set; the default accepts at once.
        /// </summary>
        public virtual bool Finished()
        {
            return true;
        }

        public virtual bool Canceled()
        {
            return true;
        }
    }
}
