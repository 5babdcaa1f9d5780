using System;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 设备设置窗口基类：在向导窗口上加入导入/导出按钮和同步的 Finished()；
    /// 也可作为只读的状态窗口（SetStatusWindow）。
    /// </summary>
    public class BaseSettingWindow : BaseWizardWindow
    {
        /// <summary>
        /// 是否为状态查看窗口
        /// </summary>
        protected bool m_IsStatusView;

        protected Button m_btnImport;
        protected Button m_btnExport;

        public static readonly DependencyProperty IsImportVisibilityProperty =
            DependencyProperty.Register("IsImportVisibility", typeof(Visibility), typeof(BaseSettingWindow), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsExportVisibilityProperty =
            DependencyProperty.Register("IsExportVisibility", typeof(Visibility), typeof(BaseSettingWindow), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// 导入按钮是否显示
        /// </summary>
        public Visibility IsImportVisibility
        {
            get { return (Visibility)GetValue(IsImportVisibilityProperty); }
            set { SetValue(IsImportVisibilityProperty, value); }
        }

        /// <summary>
        /// 导出按钮是否显示
        /// </summary>
        public Visibility IsExportVisibility
        {
            get { return (Visibility)GetValue(IsExportVisibilityProperty); }
            set { SetValue(IsExportVisibilityProperty, value); }
        }

        public BaseSettingWindow()
        {
            m_btnImport = CreateButton(MultiLanguageHelper.GetMultiLanguage("Common.Import"), (sender, e) => ImportConfig());
            m_btnExport = CreateButton(MultiLanguageHelper.GetMultiLanguage("Common.Export"), (sender, e) => ExportConfig());
            m_btnImport.SetBinding(Button.VisibilityProperty, new System.Windows.Data.Binding("IsImportVisibility") { Source = this });
            m_btnExport.SetBinding(Button.VisibilityProperty, new System.Windows.Data.Binding("IsExportVisibility") { Source = this });
            m_buttonPanel.Children.Insert(0, m_btnExport);
            m_buttonPanel.Children.Insert(0, m_btnImport);
            this.Loaded += new RoutedEventHandler(BaseSettingWindow_Loaded);
        }

        /// <summary>
        /// 派生类没有实现导入/导出时不显示对应按钮
        /// </summary>
        private void BaseSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(BaseSettingWindow_Loaded);
            if (GetType().GetMethod("ImportConfig", Type.EmptyTypes).DeclaringType == typeof(BaseSettingWindow))
            {
                IsImportVisibility = Visibility.Collapsed;
            }
            if (GetType().GetMethod("ExportConfig", Type.EmptyTypes).DeclaringType == typeof(BaseSettingWindow))
            {
                IsExportVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 作为状态窗口：不能导入、导出和确定，只能关闭
        /// </summary>
        protected void SetStatusWindow()
        {
            m_IsStatusView = true;
            IsImportVisibility = Visibility.Collapsed;
            IsExportVisibility = Visibility.Collapsed;
            m_btnOK.Visibility = Visibility.Collapsed;
            m_btnCancel.Content = MultiLanguageHelper.GetMultiLanguage("Common.Close");
        }

        /// <summary>
        /// 导入设置，由派生类实现
        /// </summary>
        public virtual void ImportConfig()
        {
        }

        /// <summary>
        /// 导出设置，由派生类实现
        /// </summary>
        public virtual void ExportConfig()
        {
        }

        /// <summary>
        /// 同步完成设置，返回 true 时窗口以 OK 关闭；默认先离开当前页，离开成功即完成
        /// </summary>
        public virtual bool Finished()
        {
            return ExitCurrentPage();
        }

        /// <summary>
        /// 异步形式转到同步的 Finished()，派生类重写其中一个即可
        /// </summary>
        public override void Finished(Action<bool> action)
        {
            action(Finished());
        }
    }
}
