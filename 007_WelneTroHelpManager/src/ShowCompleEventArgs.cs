using System;

namespace WelneTro.HelpManager
{
    /// <summary>
    /// 帮助项显示动画完成事件参数
    /// </summary>
    public class ShowCompleEventArgs : EventArgs
    {
        public ShowCompleEventArgs(HelpItem item)
        {
            Item = item;
        }

        /// <summary>
        /// 完成显示的帮助项
        /// </summary>
        public HelpItem Item { get; private set; }
    }

    /// <summary>
    /// 帮助项鼠标事件参数
    /// </summary>
    public class MouseHelpItemEventArgs : EventArgs
    {
        public MouseHelpItemEventArgs(HelpItem item)
        {
            Item = item;
        }

        /// <summary>
        /// 被点击的帮助项
        /// </summary>
        public HelpItem Item { get; private set; }
    }
}
