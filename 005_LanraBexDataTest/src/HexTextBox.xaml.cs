/*
 * A WPF TextBox that holds bytes as hex pairs separated by single spaces and turns that text into
 * a byte array. Typed characters pass through PreviewTextInput, which lets only hex characters in
 * and adds a separator space when a pair is about to grow past two characters. PreviewKeyDown
 * manages Space, Backspace and Delete around separators, and Pasting lets only text made of
 * space-separated one- or two-character hex pieces in. TextChanged splits a three-character run at
 * the caret. GetHexData parses whatever text results.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LanraBex.DataTest
{
    /// <summary>
    /// HexTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class HexTextBox : System.Windows.Controls.TextBox
    {
        public HexTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取以HEX字符串为源数据的字节数组（字符串格式：2个字母数字加一个空格的组合）
        /// </summary>
        public byte[] GetHexData()
        {
            List<byte> aList = new List<byte>();
            string tempStr = Text.Trim();
            // Splits the trimmed text on single spaces and skips empty pieces, so runs of spaces
            // do no harm, then parses each piece in base 16; for example "0A  ff" gives {0x0A,
            // 0xFF}, and empty text gives an empty array.
            foreach (string tempSubStr in tempStr.Split(' ')) { if (tempSubStr.Trim() != "") { aList.Add((byte)(Convert.ToInt32(tempSubStr.Trim(), 16))); } }
            byte[] res = aList.ToArray();
            aList = null;
            return res;
        }

        /// <summary>
        /// 键盘按键处理
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Space)//禁止第一个字符是空格，禁止重复输入空格
            {
                // Space is swallowed on empty text and right after another space. When the caret
                // sits just before an existing space, the caret moves over that space instead of
                // typing a second one.
                if (this.Text.Length > 0)
                {
                    if ((this.CaretIndex > 0) && (this.Text[this.CaretIndex - 1] == ' '))
                    {
                        e.Handled = true;//禁止重复输入空格
                    }
                    else
                    {
                        if (this.Text.Length > this.CaretIndex)
                        {
                            if (this.Text[this.CaretIndex] == ' ')  //后一位是空格
                            {
                                e.Handled = true;
                                this.CaretIndex++;//向插入符后移动一位
                            }
                        }
                    }
                    // This check comes after the branches above, so a space typed at position 0 of
                    // non-empty text is still refused.
                    if (this.CaretIndex == 0) { e.Handled = true; return; }//禁止输入空格作为第1个字符
                }
                else { e.Handled = true; return; }//空字符串禁止空格
            }
            else if (e.Key == Key.Back)
            {
                if (this.CaretIndex > 0)
                {
                    // Moving the caret in front of the separator makes the default Backspace
                    // delete the digit before it, not the space. For example, "AB CD" with the
                    // caret at 3 becomes "A CD".
                    if (this.Text[this.CaretIndex - 1].ToString() == " ")//删除前面那位，移动插入符向前一位
                    {
                        if (this.Text.Length > this.CaretIndex)
                        {
                            if (this.Text[this.CaretIndex].ToString() != " ")
                            {
                                this.SelectionStart = this.CaretIndex - 1;
                            }
                        }
                        else
                        {
                            this.SelectionStart = this.CaretIndex - 1;
                        }
                    }
                }
            }
            else if (e.Key == Key.Delete)
            {
                if (this.CaretIndex > 0)
                {
                    // Moving the caret past the separator makes the default Delete remove the
                    // digit after it. For example, "AB CD" with the caret at 2 becomes "AB D".
                    if (this.Text.Length > this.CaretIndex + 1)
                    {
                        if (this.Text[this.CaretIndex] == ' ')//删除后面那位，移动插入符向后一位
                        {
                            if (this.Text[this.CaretIndex - 1] != ' ')
                            {
                                this.SelectionStart = this.CaretIndex + 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 粘贴事件
        /// </summary>
        private void TextBox_Pasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            //三个个条件：1，字符型；2，非空 ；3，符合字符规矩 才进入粘贴处理
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string tempStr = (String)e.DataObject.GetData(typeof(String));//粘贴的文本
                bool isOK = true;
                // Every non-empty piece between spaces must be one or two hex characters. Text
                // broken by tabs or line breaks fails this test, because such a piece is longer
                // than two characters or holds a non-hex character.
                foreach (string tempSubStr in tempStr.Split(' '))
                {
                    if ((tempSubStr != "") && (tempSubStr != " "))
                    {
                        if (!isNumberic(tempSubStr, 1))
                        {
                            isOK = false;
                            break;
                        }
                    }
                }
                if (isOK)
                {
                    int iCaret = CaretIndex;
                    // Assigning Text moves the caret, so the position saved before the selection
                    // is removed is put back afterwards.
                    this.Text = this.Text.Remove(SelectionStart, SelectionLength);//删除选中的
                    this.CaretIndex = iCaret;
                    
                    if (tempStr.Length > 0)
                    {
                        if (this.Text.Length > 0)//非空
                        {
                            #region 插入符前面插入一个空格（如果前面一位或几位不是空格）,插入符后面插入一个空格（如果后面一位或几位不是空格）
                            string ts = "";
                            // Padding gets one space for each end of the pasted text that is not
                            // already a space, so the pasted pairs stay apart from their
                            // neighbours.
                            if (tempStr[0] != ' ') { ts = ts + " "; }
                            if (tempStr[tempStr.Length - 1] != ' ') { ts = ts + " "; }
                            if (ts != null)
                            {
                                int i = iCaret;
                                // Removing the selection can leave the text shorter than the saved
                                // caret, so the insert position is clamped to the end.
                                if (i > this.Text.Length) { i = this.Text.Length; }
                                this.Text = this.Text.Insert(i, ts);//插入符插入
                                // The event is not cancelled, so the default paste then inserts
                                // the text at the caret. With a positive caret, the caret sits
                                // after the first padding space, which places the paste between
                                // the two spaces. At position 0 the padding follows the pasted
                                // text.
                                if (iCaret == 0) { this.CaretIndex = iCaret; }//往前粘贴
                                else { this.CaretIndex = iCaret + 1; }
                            }
                            #endregion
                        }
                    }
                }
                else { e.CancelCommand(); }
            }
            else { e.CancelCommand(); }
        }

        /// <summary>
        /// 文本输入处理
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Refuses any input that is not one or two hex characters; digits and a–f in either
            // case pass.
            e.Handled = !isNumberic(e.Text, 1);
            #region 自动增加空格
            if (!e.Handled)
            {
                // Typing just before two non-space characters inserts a space and leaves the caret
                // in front of it, so the new character starts its own pair. For example, typing E
                // at 3 in "AB CD" gives "AB E CD".
                if (this.Text.Length > this.CaretIndex + 1)//插入前导空格
                {
                    if (this.Text[this.CaretIndex].ToString() != " ")
                    {
                        if (this.Text[this.CaretIndex + 1].ToString() != " ")
                        {
                            int iCaret = this.CaretIndex;
                            this.Text = this.Text.Insert(iCaret, " ");//插入符插入
                            this.SelectionStart = iCaret;//自动增加空格，当前位置不变
                            return;
                        }
                    }
                }
                // When the two characters before the caret are already a full pair, a space is
                // added after them and the caret moves past it. For example, typing C at the end
                // of "AB" gives "AB C".
                if (this.CaretIndex > 1)//插入后导空格
                {
                    if (this.Text[this.CaretIndex - 1].ToString() != " ")
                    {
                        if (this.Text[this.CaretIndex - 2].ToString() != " ")
                        {
                            int iCaret = this.CaretIndex;
                            this.Text = this.Text.Insert(iCaret, " ");//插入符插入
                            this.SelectionStart = iCaret + 1;//插后的插入符位置在后
                        }
                    }
                }
            }
            #endregion
        }

        private bool isNumberic(string _string, int numberType = 0)
        {
            #region numberType=> numberType=0是限定为数据；numberType=1是16进制（A-F）；
            // Null, empty and strings longer than two characters fail, which limits accepted
            // pieces to one byte.
            if ((string.IsNullOrEmpty(_string))||(_string.Length>2)) { return false; }
            foreach (Char c in _string)
            {
                if (!Char.IsDigit(c))
                {
                    if (numberType == 1)
                    {
                        // Letters a–f are accepted in either case, and only when numberType is 1;
                        // with the default 0, only digits pass.
                        if ((c.ToString().ToLower() == "a") || (c.ToString().ToLower() == "b")
                            || (c.ToString().ToLower() == "c") || (c.ToString().ToLower() == "d")
                            || (c.ToString().ToLower() == "e") || (c.ToString().ToLower() == "f"))
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            #endregion
            return true;
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // After any change, a run of three non-space characters split by the caret gets a
            // space at the caret. For example, "ABC" with the caret at 2 becomes "AB C" with the
            // caret at 3.
            if (this.CaretIndex > 1)//插入后导空格
            {
                if (this.Text[this.CaretIndex - 1].ToString() != " ")
                {
                    if (this.Text[this.CaretIndex - 2].ToString() != " ")
                    {
                        if (this.Text.Length > this.CaretIndex)
                        {
                            if (this.Text[this.CaretIndex].ToString() != " ")
                            {
                                int iCaret = this.CaretIndex;
                                this.Text = this.Text.Insert(iCaret, " ");//插入符插入
                                this.SelectionStart = iCaret + 1;
                            }
                        }
                    }
                }
            }
        }
    }
}
