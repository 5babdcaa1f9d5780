/*
 * Extends TabItem with five brush dependency properties: two colour brushes for the selected and
 * mouse-over states, and three image brushes for the normal, hover and disabled looks. The class
 * itself reads none of them. They exist for a style or template to bind to. The static constructor
 * makes the default style key this type, so a theme style keyed by MXTabItemImage is used in place
 * of TabItem's. All five default to null, so a template binding to an unset one gets no brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelneTro.DeviceManagerTool
{
    public class MXTabItemImage : TabItem
    {
        /// <summary>
        /// Uses `as` in the getter, so it yields null rather than throwing when the value is not a
        /// Brush.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(MXTabItemImage), new PropertyMetadata(null));
        public Brush SelectedBrush
        {
            get { return this.GetValue(SelectedBrushProperty) as Brush; }
            set { this.SetValue(SelectedBrushProperty, value); }
        }

        public static readonly DependencyProperty MouseOverBrushProperty = DependencyProperty.Register("MouseOverBrush", typeof(Brush), typeof(MXTabItemImage), new PropertyMetadata(null));
        public Brush MouseOverBrush
        {
            get { return this.GetValue(MouseOverBrushProperty) as Brush; }
            set { this.SetValue(MouseOverBrushProperty, value); }
        }


        /// <summary>
        /// The three image properties use UIPropertyMetadata with a null default, matching the two
        /// brush properties above in behaviour.
        /// </summary>
        public static readonly DependencyProperty ItemImageProperty = DependencyProperty.Register("ItemImage", typeof(Brush), typeof(MXTabItemImage), new UIPropertyMetadata(null));
        public Brush ItemImage
        {
            get { return (Brush)GetValue(ItemImageProperty); }
            set { SetValue(ItemImageProperty, value); }
        }

        public static readonly DependencyProperty ItemImageOverProperty = DependencyProperty.Register("ItemImageOver", typeof(Brush), typeof(MXTabItemImage), new UIPropertyMetadata(null));
        public Brush ItemImageOver
        {
            get { return (Brush)GetValue(ItemImageOverProperty); }
            set { SetValue(ItemImageOverProperty, value); }
        }

        public static readonly DependencyProperty ItemImageDisableProperty = DependencyProperty.Register("ItemImageDisable", typeof(Brush), typeof(MXTabItemImage), new UIPropertyMetadata(null));
        public Brush ItemImageDisable
        {
            get { return (Brush)GetValue(ItemImageDisableProperty); }
            set { SetValue(ItemImageDisableProperty, value); }
        }

        static MXTabItemImage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MXTabItemImage), new FrameworkPropertyMetadata(typeof(MXTabItemImage)));
        }
    }
}
