/*
 * Finds text in a caller-supplied TextBox, ignoring case, moving either forward or backward and
 * selecting and scrolling to each hit. Both directions share m_lastIndex, so a backward find sets
 * where the next forward find starts. s_IsShow is set when the dialog loads and cleared when it
 * unloads, so other code can check whether a search dialog is already open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// TextSearchDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TextSearchDialog : BasePopupDialog
    {
        /// <summary>  
        /// 是否已经显示  
        /// </summary>  
        public static bool s_IsShow = false;

        TextBox m_Txt;
        /// <summary>
        /// Index where the next forward search starts. It wraps to 0 after the last match or after
        /// a miss.
        /// </summary>
        int m_lastIndex = 0;

        public TextSearchDialog(TextBox txt)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("TextSearchDialog.Header", this);
            m_Txt = txt;
            this.btnSearchNext.IsDefault = true;
            this.Loaded += new RoutedEventHandler(TextSearchDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(TextSearchDialog_Unloaded);
        }

        void TextSearchDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each load and unload handler removes itself, so its body runs once per dialog
            // instance.
            this.Unloaded -= new RoutedEventHandler(TextSearchDialog_Unloaded);
            s_IsShow = false;
        }

        void TextSearchDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(TextSearchDialog_Loaded);
            TextSearchDialog.s_IsShow = true;
            txtKey.Focus();
        }

        private void btnSearchNext_Click(object sender, RoutedEventArgs e)
        {
            if (m_Txt != null && m_Txt.Text != "" && txtKey.Text != "")
            {
                // The target text may have become shorter since the last search. A start index
                // beyond its length would make IndexOf throw, so the search restarts from the
                // beginning.
                if (m_lastIndex > m_Txt.Text.Length)
                {
                    m_lastIndex = 0;
                }
                // Both strings are lowercased to ignore case. For example, with text "abcabc" and
                // key "BC" the first hit is at 1 and the next search starts at 3. The second hit
                // is at 4, which gives 6, and 6 is not less than the length 6, so the index wraps
                // to 0.
                int nIndex = m_Txt.Text.ToLower().IndexOf(txtKey.Text.ToLower(), m_lastIndex);
                if (nIndex >= 0)
                {
                    m_lastIndex = nIndex + txtKey.Text.Length;
                    if (m_lastIndex >= m_Txt.Text.Length)
                    {
                        m_lastIndex = 0;
                    }
                    m_Txt.Select(nIndex, txtKey.Text.Length);
                    m_Txt.ScrollToLine(m_Txt.GetLineIndexFromCharacterIndex(nIndex));
                }
                else
                {
                    // With no match, the next search starts again from the top of the text.
                    m_lastIndex = 0;
                }
                // Focus goes back to the target box so the selection just made is shown there.
                m_Txt.Focus();
            }
        }     

        private void btnCnacel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSearchBack_Click(object sender, RoutedEventArgs e)
        {
            if (m_Txt != null && m_Txt.Text != "" && txtKey.Text != "")
            {
                // Searches backward from the current selection start. It then updates m_lastIndex,
                // so a following forward search continues after the text it found.
                int nIndex = m_Txt.Text.ToLower().LastIndexOf(txtKey.Text.ToLower(), m_Txt.SelectionStart);
                if (nIndex >= 0)
                {
                    m_lastIndex = nIndex + txtKey.Text.Length;
                    if (m_lastIndex >= m_Txt.Text.Length)
                    {
                        m_lastIndex = 0;
                    }
                    m_Txt.Select(nIndex, txtKey.Text.Length);
                    m_Txt.ScrollToLine(m_Txt.GetLineIndexFromCharacterIndex(nIndex));
                }
                m_Txt.Focus();
            }
        }
    }
}
