using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanraBex.Windows.Controls.Editor
{
    /// <summary>
    /// 十六进制/ASCII输入框：十六进制时只接受0-9、A-F和空格；切换格式时把已有内容转换为另一种格式显示
    /// </summary>
    public class InputBox : TextBox
    {
        public InputBox()
        {
            DataObject.AddPastingHandler(this, OnPaste);
        }

        #region 属性
        public static readonly DependencyProperty IsHexProperty =
            DependencyProperty.Register("IsHex", typeof(bool), typeof(InputBox), new UIPropertyMetadata(false, OnFormatChanged));
        /// <summary>
        /// 是否十六进制格式
        /// </summary>
        public bool IsHex
        {
            get { return (bool)GetValue(IsHexProperty); }
            set { SetValue(IsHexProperty, value); }
        }

        public static readonly DependencyProperty IsASCIIProperty =
            DependencyProperty.Register("IsASCII", typeof(bool), typeof(InputBox), new UIPropertyMetadata(true, OnFormatChanged));
        /// <summary>
        /// 是否ASCII格式
        /// </summary>
        public bool IsASCII
        {
            get { return (bool)GetValue(IsASCIIProperty); }
            set { SetValue(IsASCIIProperty, value); }
        }
        #endregion

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBox box = d as InputBox;
            if (box == null || !(bool)e.NewValue || string.IsNullOrEmpty(box.Text))
            {
                return;
            }
            try
            {
                if (e.Property == IsHexProperty)
                {
                    //ASCII -> 十六进制
                    box.Text = BitConverter.ToString(Encoding.ASCII.GetBytes(box.Text)).Replace("-", " ");
                }
                else
                {
                    //十六进制 -> ASCII
                    string hex = box.Text.Replace(" ", "");
                    byte[] data = new byte[hex.Length / 2];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                    }
                    box.Text = Encoding.ASCII.GetString(data);
                }
            }
            catch
            {
                box.Text = string.Empty;
            }
        }

        private static bool IsHexText(string text)
        {
            return text.All(c => c == ' ' || Uri.IsHexDigit(c));
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (IsHex && !IsHexText(e.Text))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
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
