/*
 * Popup dialog that hosts a name-object selector control and exposes it through Selector so the
 * caller can read the choice after the dialog closes; OK and Cancel only set DialogResult, and
 * Help forwards to the base dialog's help handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Windows.Dialog
{
    public partial class NameObjectSelectDialog : BasePopupDialog
    {
        public NameObjectSelectDialog()
        {
            this.InitializeComponent();
        }

        public LanraBex.Windows.Controls.NameObjectSelector Selector
        {
          get
          {
           return this.nameObjectSelector;
          }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
           this.DialogResult = Windows.DialogResult.OK;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
           this.DialogResult = Windows.DialogResult.Cancel;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            base.OnShowHelp(new System.EventArgs());
        }
    }
}
