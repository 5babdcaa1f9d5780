/*
 * Extends the WPF menu item with extra dependency properties for a style or template to bind to,
 * and sizes its submenu to fill the context menu that holds it. When the submenu opens, the item
 * derives the child panel height, width, presenter width and a vertical offset from the parent
 * context menu's measured size and from the items above this one. If the panel would be narrower
 * than 250, it widens the menu. It then gives each direct child menu item the height of the
 * tallest one. Both steps run before the base open handler, each time the submenu opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace LanraBex.Windows.Controls
{
    public class Office2007MenuItem : MenuItem
    {
        public string Description
        {
            get { return (string)this.GetValue(DescriptionProperty); }
            set { this.SetValue(DescriptionProperty, value); }
        }

        public string ChildDescription
        {
            get { return (string)this.GetValue(ChildDescriptionProperty); }
            set { this.SetValue(ChildDescriptionProperty, value); }
        }

        public Visibility HeaderBrushVisibility
        {
            get { return (Visibility)this.GetValue(HeaderBrushVisibilityProperty); }
            set { this.SetValue(HeaderBrushVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to NaN, which WPF layout treats as no explicit size; it gets a real value only
        /// when the item sits directly in a ContextMenu and its submenu opens.
        /// </summary>
        public double ChildPanelHeight
        {
            get { return (double)this.GetValue(ChildPanelHeightProperty); }
            set { this.SetValue(ChildPanelHeightProperty, value); }
        }

        public double ChildPanelWidth
        {
            get { return (double)this.GetValue(ChildPanelWidthProperty); }
            set { this.SetValue(ChildPanelWidthProperty, value); }
        }

        /// <summary>
        /// Always zero or negative once computed, because it is the negated sum of the heights of
        /// the visible items above this one.
        /// </summary>
        public int ChildPanelVerticalOffset
        {
            get { return (int)this.GetValue(ChildPanelVerticalOffsetProperty); }
            set { this.SetValue(ChildPanelVerticalOffsetProperty, value); }
        }

        public double SubItemsPresenterWidth
        {
            get { return (double)this.GetValue(SubItemsPresenterWidthProperty); }
            set { this.SetValue(SubItemsPresenterWidthProperty, value); }
        }

        public string IconName
        {
            get { return (string)this.GetValue(IconNameProperty); }
            set { this.SetValue(IconNameProperty, value); }
        }

        /// <summary>
        /// Registration defaults are empty strings for the three text properties, Collapsed for
        /// HeaderBrushVisibility, NaN for the three size properties and 0 for the offset.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(Office2007MenuItem), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ChildDescriptionProperty = DependencyProperty.Register("ChildDescription", typeof(string), typeof(Office2007MenuItem), new UIPropertyMetadata(""));
        public static readonly DependencyProperty HeaderBrushVisibilityProperty = DependencyProperty.Register("HeaderBrushVisibility", typeof(Visibility), typeof(Office2007MenuItem), new UIPropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty ChildPanelHeightProperty = DependencyProperty.Register("ChildPanelHeight", typeof(double), typeof(Office2007MenuItem), new UIPropertyMetadata(double.NaN));
        public static readonly DependencyProperty ChildPanelWidthProperty = DependencyProperty.Register("ChildPanelWidth", typeof(double), typeof(Office2007MenuItem), new UIPropertyMetadata(double.NaN));
        public static readonly DependencyProperty ChildPanelVerticalOffsetProperty = DependencyProperty.Register("ChildPanelVerticalOffset", typeof(int), typeof(Office2007MenuItem), new UIPropertyMetadata(0));
        public static readonly DependencyProperty SubItemsPresenterWidthProperty = DependencyProperty.Register("SubItemsPresenterWidth", typeof(double), typeof(Office2007MenuItem), new UIPropertyMetadata(double.NaN));
        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(Office2007MenuItem), new UIPropertyMetadata(""));

        /// <summary>
        /// Both helpers read ActualHeight and ActualWidth from the last layout pass, so they
        /// reflect sizes measured before this opening.
        /// </summary>
        protected override void OnSubmenuOpened(RoutedEventArgs e)
        {
            this.SetSubmenuItemPanelSize();
            this.SetSubMenuItemHeight(this.Items);
            base.OnSubmenuOpened(e);
        }

        private void SetSubmenuItemPanelSize()
        {
            // Does nothing unless the logical parent is a ContextMenu; an item nested under
            // another MenuItem keeps whatever sizes it already had.
            if (this.Parent != null)
            {
                ContextMenu parentMenu = this.Parent as ContextMenu;
                if (parentMenu != null)
                {
                    //-54代表子菜单项距离上边距和下班距的距离
                    this.ChildPanelHeight = parentMenu.ActualHeight - 54;
                    //-10代表子菜单项距离左右两边的距离
                    this.ChildPanelWidth = parentMenu.ActualWidth - this.ActualWidth - 10;
                    // Enforces a minimum panel width of 250 by growing the parent menu by the
                    // shortfall, e.g. menu 400 wide and item 180 wide give 400 - 180 - 10 = 210,
                    // so the menu becomes 440 and the panel 250.
                    if (this.ChildPanelWidth < 250)
                    {
                        parentMenu.Width = parentMenu.ActualWidth + (250 - this.ChildPanelWidth);
                        this.ChildPanelWidth = 250;
                    }
                    // The presenter is kept 11 narrower than the panel, after the minimum width
                    // has been applied.
                    this.SubItemsPresenterWidth = ChildPanelWidth - 11;

                    // IndexOf returns -1 when this item is not in the menu's Items, in which case
                    // the loop does not run and the offset stays 0.
                    int itemIndex = parentMenu.Items.IndexOf(this);
                    double offset = 0;
                    for (int i = 0; i < itemIndex; i++)
                    {
                        FrameworkElement element = parentMenu.Items[i] as FrameworkElement;
                        // Non-FrameworkElement items add nothing, and Hidden items still count
                        // because only Collapsed is excluded; e.g. two items above of height 30
                        // with top and bottom margins of 2 give 68.
                        if (element != null && element.Visibility != Visibility.Collapsed)
                        {
                            offset = offset + element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
                        }
                    }

                    // The cast truncates the fraction before negation, so an offset of 68.6
                    // becomes -68.
                    this.ChildPanelVerticalOffset = -(int)offset;
                }
            }
        }

        /// <summary>
        /// Two passes: find the greatest ActualHeight among child MenuItems, then assign it as an
        /// explicit Height to each of them; entries that are not MenuItems are neither measured nor
        /// resized.
        /// </summary>
        private void SetSubMenuItemHeight(ItemCollection items)
        {
            double maxHeight = 0;
            foreach (object item in items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null && menuItem.ActualHeight > maxHeight)
                {
                    maxHeight = menuItem.ActualHeight;
                }
            }
            // When no child MenuItem exists or none has been laid out yet, every ActualHeight is 0
            // and no height is set.
            if (maxHeight > 0)
            {
                foreach (object item in items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        menuItem.Height = maxHeight;
                    }
                }
            }
        }
    }
}
