/*
 * Hosts a wizard made of IWizardContent pages in a list control. The wizard exposes the current
 * page through the SelectedIndex dependency property and lets SelectionChanged subscribers veto a
 * page change. On the first Loaded event it selects page 0, but only if pages were already added
 * through AddWizardItem. After that first selection, each list change is handled in three steps:
 * it is reverted to the last committed index, passed to the SelectionChanged subscribers, and
 * re-applied only if they return true. m_LastSelectedIndex holds the committed index that this
 * check compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// Interaction logic for WizardControl.xaml
    /// </summary>
    public partial class WizardControl : UserControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(WizardControl), new UIPropertyMetadata(-1));
        public static readonly DependencyProperty WizardContentListProperty = DependencyProperty.Register(
            "WizardContentList", typeof(List<IWizardContent>), typeof(WizardControl), new UIPropertyMetadata(new List<IWizardContent>()));

        public event SelectionChangedHandler SelectionChanged;
        /// <summary>
        /// A value of -1 means no page has been committed yet. While it is negative, changes go
        /// through the else branch of the handler, which ignores the subscriber's return value.
        /// </summary>
        private int m_LastSelectedIndex = -1;
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
        public List<IWizardContent> WizardContentList
        {
            get { return (List<IWizardContent>)GetValue(WizardContentListProperty); }
            set { SetValue(WizardContentListProperty, value); }
        }

        public WizardControl()
        {
            InitializeComponent();
            this.wizardGroup.Style = StyleManager.GetStyle("WizardContent");
            this.m_WizardList.SelectionChanged += new SelectionChangedEventHandler(m_WizardList_SelectionChanged);
            // Replaces the list from the registered default metadata. That default list object
            // would otherwise be shared by every WizardControl, so pages added to one wizard would
            // appear in all of them.
            WizardContentList = new List<IWizardContent>();
            this.Loaded += new RoutedEventHandler(WizardControl_Loaded);
        }

        void WizardControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once, so the initial selection of page 0 runs only on the first
            // Loaded event and not each time the control is loaded again.
            this.Loaded -= new RoutedEventHandler(WizardControl_Loaded);
            if (WizardContentList.Count > 0)
            {
                m_LastSelectedIndex = 0;
                SelectedIndex = 0;
            }
        }

        private void m_WizardList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //随点随更新 不再判断当前索引是否改变
            //防止重新调用初始设置后刷新功能无法使用
            if (m_LastSelectedIndex >= 0)
            {
                if (SelectionChanged != null)
                {
                    // The handler detaches itself while it writes SelectedIndex below, so those
                    // writes cannot re-enter this method.
                    m_WizardList.SelectionChanged -= new SelectionChangedEventHandler(m_WizardList_SelectionChanged);
                    int newIndex = SelectedIndex;
                    // Rolls back to the old index before asking the subscriber. If the subscriber
                    // returns false, the wizard stays on that old page.
                    SelectedIndex = m_LastSelectedIndex;
                    e.Handled = true;
                    if (SelectionChanged(m_LastSelectedIndex, newIndex))
                    {
                        SelectedIndex = newIndex;
                        m_LastSelectedIndex = SelectedIndex;
                    }
                    m_WizardList.SelectionChanged += new SelectionChangedEventHandler(m_WizardList_SelectionChanged);
                }
            }
            else
            {
                if (SelectionChanged != null)
                {
                    // The subscriber's answer is not checked here. The first selection is always
                    // committed.
                    SelectionChanged(m_LastSelectedIndex, SelectedIndex);
                }

                m_LastSelectedIndex = SelectedIndex;
            }
        }

        public void AddWizardItem(IWizardContent page)
        {
            // Adding the same page again is ignored, so each page appears once in the list.
            if (!WizardContentList.Contains(page))
            {
                WizardContentList.Add(page);
            }
        }
    }
}
