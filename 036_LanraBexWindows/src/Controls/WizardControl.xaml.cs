/*
 * Hosts a list of wizard pages and lets a subscriber to SelectionChanged approve or refuse each
 * move between them. The Loaded handler marks page 0 as the last accepted index. After that, every
 * selection change of m_WizardList is first reverted and then handed to the subscriber with the
 * old and new index. The new index is applied only if the subscriber returns true.
 * m_LastSelectedIndex is the state these handlers share, and -1 means no selection has been
 * accepted yet.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// WizardControl.xaml 的交互逻辑
    /// </summary>
    public partial class WizardControl : UserControl
    {
        public event SelectionChangedHandler SelectionChanged;


        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(WizardControl), new UIPropertyMetadata(-1));

        public List<IWizardContent> WizardContentList
        {
            get { return (List<IWizardContent>)GetValue(WizardContentListProperty); }
            set { SetValue(WizardContentListProperty, value); }
        }

        public static readonly DependencyProperty WizardContentListProperty =
            DependencyProperty.Register("WizardContentList", typeof(List<IWizardContent>), typeof(WizardControl),
            new UIPropertyMetadata(new List<IWizardContent>()));

        /// <summary>
        /// Holds the last index the subscriber accepted; -1 until Loaded runs or a first selection
        /// is recorded.
        /// </summary>
        private int m_LastSelectedIndex = -1;
        public WizardControl()
        {
            InitializeComponent();
            wizardGroup.Style = StyleManager.GetStyle("WizardContent");
            m_WizardList.SelectionChanged += new SelectionChangedEventHandler(m_WizardList_SelectionChanged);
            // Gives each instance its own list, because the list in the property metadata is one
            // object that every WizardControl would otherwise share.
            WizardContentList = new List<IWizardContent>();
            this.Loaded += new RoutedEventHandler(WizardControl_Loaded);
        }

        private void WizardControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so the first-page setup runs only once, even if the control is
            // loaded again.
            this.Loaded -= WizardControl_Loaded;
            if (WizardContentList.Count > 0)
            {
                // Setting the last index before SelectedIndex means this selection, and every
                // later one, goes through the veto branch of m_WizardList_SelectionChanged.
                m_LastSelectedIndex = 0;
                SelectedIndex = 0;
            }
        }

        private void m_WizardList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If no subscriber is attached in this branch, nothing is reverted and
            // m_LastSelectedIndex stays as it was.
            if (m_LastSelectedIndex >= 0)
            {
                if (SelectionChanged != null)
                {
                    // The handler is detached during the index writes below so that they cannot
                    // re-enter it if they raise the list's SelectionChanged.
                    m_WizardList.SelectionChanged -= m_WizardList_SelectionChanged;
                    int newIndex = SelectedIndex;
                    SelectedIndex = m_LastSelectedIndex;
                    e.Handled = true;
                    // Example: last accepted 1, user picks 3, so the subscriber gets (1, 3).
                    // Returning false leaves the index at 1, and returning true sets it to 3 and
                    // records 3.
                    if (SelectionChanged(m_LastSelectedIndex, newIndex))
                    {
                        SelectedIndex = newIndex;
                        m_LastSelectedIndex = SelectedIndex;
                    }
                    m_WizardList.SelectionChanged += m_WizardList_SelectionChanged;
                }
            }
            else
            {
                // Before any accepted selection the subscriber is only told, with -1 as the old
                // index, and cannot refuse the change.
                if (SelectionChanged != null)
                {
                    SelectionChanged(m_LastSelectedIndex, SelectedIndex);
                }
                m_LastSelectedIndex = SelectedIndex;
            }
        }

        public void AddWizardItem(IWizardContent page)
        {
            // Adding a page that the list already contains does nothing.
            if (!WizardContentList.Contains(page))
            {
                WizardContentList.Add(page);
            }
        }
    }
}
