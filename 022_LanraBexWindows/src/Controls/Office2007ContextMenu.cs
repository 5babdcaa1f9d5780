/*
 * Context menu that, each time it opens, finds the tallest direct MenuItem by its rendered
 * ActualHeight and gives every MenuItem that same Height; entries that are not MenuItems are
 * skipped.
 */
using System.Windows.Controls;
using System.Windows;

namespace LanraBex.Windows.Controls
{
    public class Office2007ContextMenu : ContextMenu
    {
        public Office2007ContextMenu():base()
        {
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            SetMenuItemHeight(Items);
        }

        private void SetMenuItemHeight(ItemCollection items)
        {
            double maxheight = 0;
            foreach (var item in items)
            {
                MenuItem mItem = item as MenuItem;
                if (mItem != null && mItem.ActualHeight > maxheight)
                {
                    maxheight = mItem.ActualHeight;
                }
            }

            // Zero means no MenuItem has a measured height yet, so heights are left alone rather
            // than forced to 0.
            if (maxheight > 0)
            {
                foreach (var item in items)
                {
                    MenuItem mItem = item as MenuItem;
                    if (mItem != null)
                    {
                        mItem.Height = maxheight;
                    }
                }
            }
        }
    }
}
