/*
 * Popup window base that applies the shared "NormalWindow" style outside the designer and lets
 * Escape close the window through an overridable key hook.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace LanraBex.Windows
{
    public class BasePopupDialog : BaseWindow
    {
        protected override void LoadResources()
        {
            if ( !DesignerProperties.GetIsInDesignMode( this ) )
            {
                this.Style = LanraBex.Windows.StyleManager.GetStyle( "NormalWindow" );
            }
        }

        protected override void OnKeyDown( KeyEventArgs e )
        {
            // The hook runs before the base handler, so subclasses override ProcessKeyDown rather
            // than OnKeyDown.
            ProcessKeyDown( e );
            base.OnKeyDown( e );
        }

        protected virtual void ProcessKeyDown( KeyEventArgs e )
        {
            if ( e.Key == Key.Escape )
            {
                if ( CloseButtonVisibility == Visibility )
                    Close();
            }
        }
    }
}
