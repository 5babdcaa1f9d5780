/*
 * Extends the welcome dialog with a small close button over the corner of its info grid. A click
 * on that button and the Esc key both raise one static CloseButtonEvent. The button is built only
 * once the window has loaded, because placing it needs the grid's size. IsShowFinished stays false
 * until the content has first been rendered, so other code can check it to learn whether the
 * welcome screen has appeared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanraBex.Helper;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 带有关闭按钮的欢迎界面
    /// </summary>
    public class WelcomeHasCloseButtonDialog:WelcomeDialog
    {
        /// <summary>
        /// 关闭欢迎窗口的自定义事件
        /// </summary>
        public static event EventHandler CloseButtonEvent;

        /// <summary>
        /// 完成启动fla界面的显示
        /// </summary>
        public bool IsShowFinished;


        public WelcomeHasCloseButtonDialog()
        {
            IsShowFinished = false;
            // The close button is placed in Loaded, where gridInfo's Width and Height are read to
            // position it.
            this.Loaded += WelcomeHasCloseButtonDialog_Loaded;
        }

        private void WelcomeHasCloseButtonDialog_Loaded(object sender, RoutedEventArgs e)
        {
            WelcomeCloseButton btnClose = new WelcomeCloseButton();
            this.gridInfo.Children.Add(btnClose);
            btnClose.Close.Click += Close_Click;
            btnClose.Width = 30;
            btnClose.Height = 30;
            double grid_x = this.gridInfo.Width;
            double grid_y = this.gridInfo.Height;
            double close_width = btnClose.Width / 2;
            double close_height = btnClose.Height / 2;
            // Each margin is offset by half the button's size. With a 400 by 300 grid the margin
            // is (385, -15, -15, 285), so the 30 by 30 button hangs half outside the grid's top
            // and right edges. gridInfo needs an explicit Width and Height, because unset values
            // are NaN in WPF.
            btnClose.Margin = new System.Windows.Thickness(grid_x - btnClose.Width / 2, 0 - close_height, 0 - close_width, grid_y - btnClose.Height / 2);   
        }

        /// <summary>
        /// 点击按钮关闭欢迎界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseButtonEvent(object sender, RoutedEventArgs e)
        {
            // CloseButtonEvent is static, so a handler hears closes from every welcome dialog
            // instance. Nothing happens if no handler is subscribed.
            if (CloseButtonEvent != null)
                CloseButtonEvent(sender, e);
        }

        /// <summary>
        /// 定义点击按钮所触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            OnCloseButtonEvent(sender, e);
        }

        /// <summary>
        /// 欢迎界面内容呈现后触发的事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            TestHelper.WriteLog("IsShowFinished");
            IsShowFinished = true;
        }

        /// <summary>
        /// 按下Esc时触发的事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Esc raises the same event as the button, but with the dialog rather than the
                // button as sender.
                OnCloseButtonEvent(this, e);
            }
        }
    }
}
