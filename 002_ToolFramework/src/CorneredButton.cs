/*
 * Button with an added CornerRadius dependency property, defaulting to 0 on every corner, for a
 * style or template to bind; the class itself applies no rounding.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.Framework
{
    public class CorneredButton : Button
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CorneredButton),
                new UIPropertyMetadata(new CornerRadius(0)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
   
    }
}
