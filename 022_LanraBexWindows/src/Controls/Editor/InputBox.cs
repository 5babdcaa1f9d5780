using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanraBex.Windows.Controls.Editor
{
    /// <summary>
    /// 注册包、心跳包等数据的输入框：IsHex 时只接受十六进制字符和空格（输入和粘贴都检查），
    /// IsASCII 时接受任意文本。两种方式由页面按包类型切换。
    /// </summary>
    public class InputBox : TextBox
    {
        public static readonly DependencyProperty IsHexProperty =
            DependencyProperty.Register("IsHex", typeof(bool), typeof(InputBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsASCIIProperty =
            DependencyProperty.Register("IsASCII", typeof(bool), typeof(InputBox), new UIPropertyMetadata(true));

        /// <summary>
        /// 是否为十六进制输入
        /// </summary>
        public bool IsHex
        {
            get { return (bool)GetValue(IsHexProperty); }
            set { SetValue(IsHexProperty, value); }
        }

        /// <summary>
        /// 是否为ASCII输入
        /// </summary>
        public bool IsASCII
        {
            get { return (bool)GetValue(IsASCIIProperty); }
            set { SetValue(IsASCIIProperty, value); }
        }

        public InputBox()
        {
            this.PreviewTextInput += new TextCompositionEventHandler(InputBox_PreviewTextInput);
            DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(InputBox_Pasting));
        }

        /// <summary>
        /// 十六进制方式下，只接受十六进制字符和空格
        /// </summary>
        private static bool IsHexText(string text)
        {
            foreach (char c in text)
            {
                if (!Uri.IsHexDigit(c) && c != ' ')
                {
                    return false;
                }
            }
            return true;
        }

        private void InputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (IsHex && !IsHexText(e.Text))
            {
                e.Handled = true;
            }
        }

        private void InputBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (IsHex)
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                if (text == null || !IsHexText(text))
                {
                    e.CancelCommand();
                }
            }
        }
    }
}
