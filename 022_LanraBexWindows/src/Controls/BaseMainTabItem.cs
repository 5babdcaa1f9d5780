/*
 * A WPF tab item that exposes an image and a close-button visibility as dependency properties and
 * wires its template parts once the template is applied. The close button hands the tab to
 * FrameworkWindowHolder.FrameworkWindow.DeleteTabWindow, and ItemImage becomes the source of the
 * image brush used as the opacity mask of the template's ItemImg grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LanraBex.Windows.Controls
{
    public class BaseMainTabItem : TabItem
    {
        public BitmapImage ItemImage
        {
            get { return (BitmapImage)GetValue(ItemImageProperty); }
            set { SetValue(ItemImageProperty, value); }
        }
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }
        /// <summary>
        /// Template parts are found by name, and a part that is missing or of another type is
        /// skipped. No property-changed callback is registered, so the image is copied only here,
        /// and setting ItemImage after the template is applied leaves the mask unchanged.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button closeButton = this.Template.FindName("closeButton", this) as Button;
            if (closeButton != null)
            {
                closeButton.Click += (sender, e) =>
           {
               FrameworkWindowHolder.FrameworkWindow.DeleteTabWindow(this);
           };
            }
            Grid itemImage = this.Template.FindName("ItemImg", this) as Grid;
            if (itemImage != null)
            {
                ImageBrush imgBrush = itemImage.OpacityMask as ImageBrush;
                if (imgBrush != null)
                {
                    imgBrush.ImageSource = ItemImage;
                }
            }
        }
        public static readonly DependencyProperty ItemImageProperty =
                DependencyProperty.Register("ItemImage", typeof(BitmapImage), typeof(BaseMainTabItem));
        /// <summary>
        /// Registered with Visibility.Collapsed as the default; ItemImage has no metadata and
        /// defaults to null.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty =
                DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(BaseMainTabItem), new UIPropertyMetadata(Visibility.Collapsed));
    }
}
