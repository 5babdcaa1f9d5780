/*
 * A tab window that hosts a NetTestControl as its content and takes its title from a localized
 * string. When RemoveTabWindow is called, it tells the control to close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LanraBex.DataTest;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    public class NetTestTabWindow:BaseTabWindow
    {
        NetTestControl m_Ctrl;
        public NetTestTabWindow()
        {
            m_Ctrl = new NetTestControl();
            this.Content = m_Ctrl;
            
            WindowTitle = MultiLanguageHelper.GetMultiLanguage("NetTestTabWindow.Title", this);
        }

        /// <summary>
        /// TableWindow标题栏图标
        /// </summary>
        public override BitmapImage ItemImage
        {
            get
            {
                // Each get builds a new BitmapImage from the site-of-origin icon file; the setter
                // writes to the base property, which this getter never reads.
                return new BitmapImage(new Uri("pack://siteoforigin:,,,/Image/TabItemNetTest.png"));
            }
            set
            {
                base.ItemImage = value;
            }
        }

        public override void RemoveTabWindow()
        {
            m_Ctrl.OnControlClose();
        }
    }
}
