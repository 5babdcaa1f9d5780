/*
 * Menu command that keeps the Options object supplied at construction and shows the shared
 * settings icon from BaseServiceApp.
 */
using System.Windows;

namespace WelneTro.BaseService.Command
{
    /// <summary>
    /// 选项命令
    /// </summary>
    public class OptionCommand : ICommand
    {
        /// <summary>
        /// 选项集
        /// </summary>
        private Options m_options;

        /// <summary>
        /// 构建函数
        /// </summary>
        public OptionCommand(Options options)
        {
            // Kept as given; a null value is not rejected.
            m_options = options;
        }

        public void Execute()
        {

        }

        /// <summary>
        /// 获取图标
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                return BaseServiceApp.SingleInstance.SettingIcon;
            }
        }

        /// <summary>
        /// 根据是否设置，获取依赖对象的扩展器的可见性
        /// </summary>
        /// <param name="visable">扩展器的可见性</param>
        /// <returns>依赖对象的扩展器的可见性</returns>
        private Visibility GetExpanderVisibility(bool visable)
        {
            // Maps true to Visible and false to Collapsed, which, unlike Hidden, also frees the
            // element's layout space.
            if (visable)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }
}
