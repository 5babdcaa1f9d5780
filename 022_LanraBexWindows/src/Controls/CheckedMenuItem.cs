/*
 * A WPF menu item that loads a checked-state icon from a fixed relative path under the application
 * directory when it is constructed. It also gives its direct MenuItem children one common height
 * each time its submenu opens.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WelneTro.Services;


namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// 选中菜单项
    /// </summary>
    public class CheckedMenuItem : Office2007MenuItem
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CheckedMenuItem()
        {
            // The icon is assigned once per instance, and any later assignment to CheckedImage
            // replaces it.
            CheckedImage = GetImage();
        }

        /// <summary>
        /// 图标路径
        /// </summary>
        private BitmapImage GetImage()
        {
            string iconPath = "Images\\MainMenu\\checked.png";    //默认选中图标为
            BitmapImage image = null;
            if (iconPath != "")
            {
                image = new BitmapImage();
                image.BeginInit();
                // Path.Combine joins the application directory and the relative path into an
                // absolute path for the Uri. The BeginInit/EndInit pair brackets the UriSource
                // assignment.
                image.UriSource = new Uri(Path.Combine(UiServices.Path.AppPath, iconPath));
                image.EndInit();
            }
            return image;
        }

        /// <summary>
        /// 选中图标
        /// </summary>
        public static readonly DependencyProperty CheckedImageProperty = DependencyProperty.Register("CheckedImage", typeof(BitmapImage), typeof(CheckedMenuItem), new UIPropertyMetadata(null));

        /// <summary>
        /// 选中图标
        /// </summary>
        public BitmapImage CheckedImage
        {
            get { return (BitmapImage) GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        protected override void OnSubmenuOpened(RoutedEventArgs e)
        {
            // Heights are set before the base handler runs, so the opening logic sees the adjusted
            // items.
            SetSubMenuItemHeight(this.Items);
            base.OnSubmenuOpened(e);
        }

        /// <summary>
        /// 设置子项的高度，使其都以最高的子项高度为准
        /// </summary>
        /// <param name="items"></param>
        private void SetSubMenuItemHeight(ItemCollection items)
        {
            var height = 0.0;
            // Items that are not MenuItem, such as separators, are skipped. For example, children
            // measuring 22, 30 and 26 all become 30.
            foreach (var item in items)
            {
                var miItem = item as MenuItem;
                if (miItem != null && miItem.ActualHeight > height) height = miItem.ActualHeight;
            }
            // If no MenuItem child has a measured height yet, every height is left unchanged.
            if (height > 0.0)
                foreach (var item in items)
                {
                    var miItem = item as MenuItem;
                    if (miItem != null) miItem.Height = height;
                }
        }
    }
}
