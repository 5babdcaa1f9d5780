using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows.Controls;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 向导窗口基类：上方是向导页（WizardControl），下方是确定/取消按钮。
    /// 派生类在构造函数中用 AddContentControl 加入页面，重写 GetWizardParameters 给每页提供参数，
    /// 重写 Finished 完成设置；切换页面时先离开旧页（ExitPage）再进入新页（EnterPage）。
    /// </summary>
    public class BaseWizardWindow : BasePopupDialog
    {
        #region 字段

        /// <summary>
        /// 向导控件
        /// </summary>
        protected WizardControl m_wizardCtrl;

        /// <summary>
        /// 按加入顺序保存的向导页
        /// </summary>
        protected List<IWizardContent> m_mainControlList = new List<IWizardContent>();

        /// <summary>
        /// 向导的初始数据，默认作为每页的参数
        /// </summary>
        protected object m_initiator;

        /// <summary>
        /// 是否为新建（而不是修改）
        /// </summary>
        protected bool m_isCreate;

        /// <summary>
        /// 底部按钮栏
        /// </summary>
        protected StackPanel m_buttonPanel;

        protected Button m_btnOK;
        protected Button m_btnCancel;

        #endregion

        public BaseWizardWindow()
        {
            this.Width = 600;
            this.Height = 500;

            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            m_wizardCtrl = new WizardControl();
            m_wizardCtrl.SelectionChanged += new SelectionChangedHandler(WizardCtrl_SelectionChanged);
            Grid.SetRow(m_wizardCtrl, 0);
            grid.Children.Add(m_wizardCtrl);

            m_buttonPanel = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(5) };
            Grid.SetRow(m_buttonPanel, 1);
            grid.Children.Add(m_buttonPanel);

            m_btnOK = CreateButton(MultiLanguageHelper.GetMultiLanguage("Common.OK"), BtnOK_Click);
            m_btnCancel = CreateButton(MultiLanguageHelper.GetMultiLanguage("Common.Cancel"), BtnCancel_Click);
            m_buttonPanel.Children.Add(m_btnOK);
            m_buttonPanel.Children.Add(m_btnCancel);

            this.Content = grid;
        }

        /// <summary>
        /// 生成底部按钮
        /// </summary>
        protected Button CreateButton(string text, RoutedEventHandler click)
        {
            Button button = new Button() { Content = text, MinWidth = 75, Margin = new Thickness(5, 0, 0, 0) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// 加入一个向导页
        /// </summary>
        public void AddContentControl(IWizardContent content)
        {
            if (content != null && !m_mainControlList.Contains(content))
            {
                m_mainControlList.Add(content);
                m_wizardCtrl.AddWizardItem(content);
            }
        }

        /// <summary>
        /// 所有向导页
        /// </summary>
        public List<IWizardContent> GetContentControlList()
        {
            return m_mainControlList;
        }

        /// <summary>
        /// 由派生类实现，根据index值获取对应页面所需的参数；默认为初始数据
        /// </summary>
        /// <param name="index">向导页的索引值</param>
        /// <returns>页面所需的参数</returns>
        public virtual object GetWizardParameters(int index)
        {
            return m_initiator;
        }

        /// <summary>
        /// 完成设置，结果通过 action 返回；返回 true 时窗口以 OK 关闭。
        /// 调用前当前页已离开（BtnOK_Click），默认即完成。
        /// </summary>
        public virtual void Finished(Action<bool> action)
        {
            action(true);
        }

        /// <summary>
        /// 离开当前页（页面校验并取回数据），没有页面时为 true
        /// </summary>
        protected bool ExitCurrentPage()
        {
            int index = m_wizardCtrl.SelectedIndex;
            if (index >= 0 && index < m_mainControlList.Count)
            {
                return m_mainControlList[index].ExitPage(GetWizardParameters(index));
            }
            return true;
        }

        /// <summary>
        /// 切换页面：同一页时重新进入（刷新），否则旧页离开成功后才进入新页
        /// </summary>
        private bool WizardCtrl_SelectionChanged(int lastIndex, int newIndex)
        {
            if (lastIndex != newIndex && lastIndex >= 0 && lastIndex < m_mainControlList.Count)
            {
                if (!m_mainControlList[lastIndex].ExitPage(GetWizardParameters(lastIndex)))
                {
                    return false;
                }
            }
            if (newIndex >= 0 && newIndex < m_mainControlList.Count)
            {
                return m_mainControlList[newIndex].EnterPage(GetWizardParameters(newIndex));
            }
            return true;
        }

        protected virtual void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // 与切换页面一样先离开当前页，页面上的修改才进入要发送的数据
            if (!ExitCurrentPage())
            {
                return;
            }
            m_btnOK.IsEnabled = false;
            Finished((result) =>
            {
                m_btnOK.IsEnabled = true;
                if (result)
                {
                    this.DialogResult = DialogResult.OK;
                }
            });
        }

        protected virtual void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
