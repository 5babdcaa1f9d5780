/*
 * Shows an IPv4 address as four TextBoxes, txtIP1 to txtIP4, and keeps them in step with the
 * two-way string property Value. A write to Value reaches the boxes through the property-changed
 * callback. The keyboard, paste and text-change handlers limit input to digits, cap each box at
 * 255, move focus between neighbouring boxes and rebuild Value from the four texts through
 * UpdateValue. SelectNext and SelectBack pick their target from whichever box has focus, so they
 * act only while one of the four is focused. The mouse and focus handlers switch the border brush
 * of bd between a highlight colour and a resting colour.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanraBex.Windows.Controls.Editor
{
    /// <summary>
    /// IPEditor.xaml 的交互逻辑
    /// </summary>
    public partial class IPEditor : UserControl
    {
        #region 属性
        /// <summary>
        /// 内容
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(IPEditor),
                new FrameworkPropertyMetadata("0.0.0.0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    if (obj != null)
                    {
                        IPEditor editor = obj as IPEditor;
                        if (editor != null)
                        {
                            // A null or empty value leaves the boxes untouched, so clearing Value
                            // does not clear the editor.
                            if(args.NewValue!=null && !string.IsNullOrEmpty(args.NewValue.ToString()))
                            {
                                // Returns early when the new string equals the previous one, so
                                // the box texts are not assigned again.
                                if (args.OldValue != null && args.OldValue.ToString() == args.NewValue.ToString())
                                    return;

                                // The value is applied only if it has exactly four dot-separated
                                // parts, so "10.0.0" changes nothing. Each part is checked on its
                                // own: "192.168.x.5" fills the first, second and fourth boxes and
                                // leaves the third as it was. The parts are not range-checked
                                // here.
                                string[] _arrays = args.NewValue.ToString().Split('.');
                                if (_arrays.Length == 4)
                                {
                                    if (editor.isNumberic(_arrays[0]))
                                    {
                                        editor.txtIP1.Text = _arrays[0];
                                    }

                                    if (editor.isNumberic(_arrays[1]))
                                    {
                                        editor.txtIP2.Text = _arrays[1];
                                    }

                                    if (editor.isNumberic(_arrays[2]))
                                    {
                                        editor.txtIP3.Text = _arrays[2];
                                    }

                                    if (editor.isNumberic(_arrays[3]))
                                    {
                                        editor.txtIP4.Text = _arrays[3];
                                    }
                                }
                            }
                        }
                    }
                }));

        /// <summary>
        /// 内容
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            // As with any dependency property, the callback above runs only when the new string
            // differs from the current one.
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public IPEditor()
        {
            InitializeComponent();
        }
        #endregion

        #region 非UI函数
        /// <summary>
        /// 确认IP是否合法
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool Verify(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (text.StartsWith("127."))
            {
                return false;
            }

            string[] _arrays = text.Split('.');
            if (_arrays.Length == 4)
            {
                foreach (var item in _arrays)
                {
                    if (!this.isNumberic(item))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 确认IP是否合法,A、B、C类地址
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool VerifyIPAddress(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Works like Verify, but the first part must also parse to a value from 1 to 223 other
            // than 127. Only the first part gets this range check.
            string[] _arrays = text.Split('.');
            if (_arrays.Length == 4)
            {
                int iIP = 0;
                if (!int.TryParse(_arrays[0], out iIP))
                    return false;

                if (iIP < 1 || iIP > 223 || iIP == 127)
                    return false;

                foreach (var item in _arrays)
                {
                    if (!this.isNumberic(item))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        #endregion

        #region UI事件
        /// <summary>
        /// 粘贴事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string data may be pasted, and it must be digits only, so pasting "1.2" or "12
            // " is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastingString = (string)e.DataObject.GetData(typeof(string));
                if (!isNumberic(pastingString))
                {
                    e.CancelCommand();
                }
                else
                {
                    // The Pasting event fires before the text is inserted, so the Value built here
                    // still holds the old box text. The pasted digits reach Value only through a
                    // later UpdateValue call, such as the one in TextBox_TextChanged.
                    UpdateValue();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// 预览输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A typed dot never enters a box because Handled is set. Instead it acts as a jump to
            // the next box.
            if (e.Text == ".")
            {
                e.Handled = true;
                TextBox tb = sender as TextBox;
                if (tb != null)
                {
                    // There is no jump when the whole text is selected or the caret is at the
                    // start, which covers an empty box. In those cases the dot is simply
                    // swallowed.
                    if (tb.SelectionLength == tb.Text.Length || tb.SelectionStart == 0)
                    {
                        return;
                    }
                }
                
                SelectNext();
                return;
            }

            // Any input that is not all digits is blocked. This is a preview event, so UpdateValue
            // runs before the character is inserted, and the new digit reaches Value only through
            // a later UpdateValue call.
            e.Handled = !this.isNumberic(e.Text);
            if (!e.Handled)
            {
                UpdateValue();
            }
        }

        /// <summary>
        /// 文本改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                int iVal = 0;
                // A value above 255 is replaced with "255" and the caret moves to the start. For
                // example, typing 9 after "25" gives "259", which becomes "255". Assigning Text
                // raises TextChanged again, and that second pass runs the rest of this method.
                if (Int32.TryParse(tb.Text, out iVal))
                {
                    if (iVal > 255)
                    {
                        tb.Text = "255";
                        tb.SelectionStart = 0;
                        return;
                    }
                }

                // A third character typed at the end moves focus to the next box: "19" plus "2"
                // gives "192" with the caret at 3, so focus moves on and the next box's text is
                // selected. After clamping, the caret sits at 0, so a clamped box does not jump.
                if (tb.Text.Length == 3 && tb.SelectionStart == tb.Text.Length)
                {
                    this.SelectNext();
                }

                // Every text change, deletions included, rebuilds Value.
                UpdateValue();
            }
        }

        /// <summary>
        /// 按键预览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (e.Key == Key.Space) //不处理空格键
                {
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Back) //向左回退
                {
                    // Backspace with the caret at the start and nothing selected moves to the end
                    // of the previous box. The key is not marked handled.
                    if (tb.SelectionStart == 0 && tb.SelectionLength == 0)
                    {
                        this.SelectBack();
                        return;
                    }
                }
                else if (e.Key == Key.Right) //向右
                {
                    // Right arrow at the end of the text moves into the next box with the caret at
                    // its start and nothing selected. The key is consumed, so the TextBox does not
                    // process it as well.
                    if (tb.SelectionStart == tb.Text.Length)
                    {
                        SelectNext(false);
                        e.Handled=true;
                        return;
                    }
                }
                else if (e.Key == Key.Left) //向左
                {
                    // Left arrow at the start moves to the end of the previous box and consumes
                    // the key.
                    if (tb.SelectionStart == 0)
                    {
                        SelectBack();
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
        #endregion

        #region 非Ui事件
        /// <summary>
        /// 下一个字段
        /// </summary>
        private void SelectNext(bool isSelectAll=true)
        {
            // Moves from the focused box to the next one with the caret at its start. When
            // isSelectAll is false, as in the Right-arrow case, the text stays unselected. Nothing
            // happens from txtIP4 or when no box has focus.
            if (this.txtIP1.IsFocused)
            {
                this.txtIP2.Focus();
                this.txtIP2.SelectionStart = 0;
                if (isSelectAll) this.txtIP2.SelectAll();
            }
            else if (this.txtIP2.IsFocused)
            {
                this.txtIP3.Focus();
                this.txtIP3.SelectionStart = 0;
                if (isSelectAll) this.txtIP3.SelectAll();

            }
            else if (this.txtIP3.IsFocused)
            {
                this.txtIP4.Focus();
                this.txtIP4.SelectionStart = 0;
                if (isSelectAll) this.txtIP4.SelectAll();
            }
        }

        /// <summary>
        /// 上一个字段
        /// </summary>
        private void SelectBack()
        {
            // Mirrors SelectNext: it moves to the previous box and puts the caret after its last
            // character. Nothing happens from txtIP1 or when no box has focus.
            if (this.txtIP4.IsFocused)
            {
                this.txtIP3.Focus();
                this.txtIP3.SelectionStart = this.txtIP3.Text.Length;
            }
            else if (this.txtIP3.IsFocused)
            {
                this.txtIP2.Focus();
                this.txtIP2.SelectionStart = this.txtIP2.Text.Length;
            }
            else if (this.txtIP2.IsFocused)
            {
                this.txtIP1.Focus();
                this.txtIP1.SelectionStart = this.txtIP1.Text.Length;
            }
        }

        /// <summary>
        /// 更新值
        /// </summary>
        private void UpdateValue()
        {
            if (this.txtIP1 == null ||
                this.txtIP2 == null||
                this.txtIP3 == null||
                this.txtIP4 == null)
            {
                return;
            }

            // Empty boxes are joined as they are, so an empty second box gives "192..1.1". When
            // that string is written back, it passes the four-part check in the callback, but the
            // empty part's box is left unchanged because the empty part is not numeric.
            string newVal = string.Format("{0}.{1}.{2}.{3}", this.txtIP1.Text, this.txtIP2.Text, this.txtIP3.Text, this.txtIP4.Text);
            Value=newVal; 
        }

        /// <summary>
        /// 是否为数字
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        private bool isNumberic(string _string)
        {
            // Null or empty text does not count as a number.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            foreach (char item in _string)
            {
                if (!char.IsDigit(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 鼠标进入
        /// 显示按键焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_Editor_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowFocus();
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_Editor_MouseLeave(object sender, MouseEventArgs e)
        {
            // The highlight stays while any of the four boxes has focus, so moving the mouse away
            // from a box being edited keeps the border lit.
            if (!this.txtIP1.IsFocused &&
                !this.txtIP2.IsFocused &&
                !this.txtIP3.IsFocused &&
                !this.txtIP4.IsFocused)
            {
                ShowLostFocuse();
            }
        }
        
        /// <summary>
        /// 获取焦点，发射的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_Editor_GotFocus(object sender, RoutedEventArgs e)
        {
            ShowFocus();
        }

        /// <summary>
        /// 失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_Editor_LostFocus(object sender, RoutedEventArgs e)
        {
            // The border goes back to the resting colour only when none of the four boxes reports
            // IsFocused.
            if (!this.txtIP1.IsFocused &&
               !this.txtIP2.IsFocused &&
               !this.txtIP3.IsFocused &&
               !this.txtIP4.IsFocused)
            {
                ShowLostFocuse();
            }
        }

        /// <summary>
        /// 焦点
        /// </summary>
        private void ShowFocus()
        {
            // A new brush is built from the colour string on every call. ShowLostFocuse sets the
            // resting colour the same way.
            bd.BorderBrush = new BrushConverter().ConvertFrom("#409EFF") as Brush;
        }

        /// <summary>
        /// 失去焦点
        /// </summary>
        private void ShowLostFocuse()
        {
            bd.BorderBrush = new BrushConverter().ConvertFrom("#D8DCE6") as Brush;
        }
        #endregion
    }
}
