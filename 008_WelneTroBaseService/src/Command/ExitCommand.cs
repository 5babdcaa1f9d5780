/*
 * Menu command that asks the user to confirm exiting, using localized message and title text, and
 * shuts the application down through the BaseServiceApp singleton when the user confirms.
 */
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;

namespace WelneTro.BaseService.Command
{
    /// <summary>
    /// 退出命令
    /// </summary>
    public class ExitCommand : ICommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public void Execute()
        {
            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ExitServiceConfirm"), MultiLanguageHelper.GetMultiLanguage("Common.Exit"),
                UiMessageButtons.OKAndCancelButton, dialogResult =>
                {
                    // Any result other than OK leaves the application running.
                    if (dialogResult == DialogResult.OK)
                    {
                        BaseServiceApp.SingleInstance.ExitApplication();
                    }
                });
        }

        /// <summary>
        /// 退出对应图标
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                // The icon comes from the shared application instance, so every exit command shows
                // the same image.
                return BaseServiceApp.SingleInstance.ExitIcon;
            }
        }
    }
}
