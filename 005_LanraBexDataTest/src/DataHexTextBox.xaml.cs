/*
 * Shows the same data in two linked text boxes, one as space-separated hex bytes and one as
 * decoded text, and keeps them in sync. The Coding property chooses the encoding used between
 * them. An edit in either box rewrites the other. Each programmatic update first detaches the
 * opposite box's TextChanged handler and reattaches it afterwards, so the two handlers do not keep
 * triggering each other. Append methods add received data to both boxes. When the text box grows
 * past 8000 characters, old text is dropped from the front and the hex box is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LanraBex.DataTest
{
    // <summary>
    // Interaction logic for DataHexTextBox.xaml
    // </summary>
    public partial class DataHexTextBox : UserControl
    {
        /// <summary>
        /// A Coding change re-decodes the hex box's bytes with the new encoding, so the bytes stay
        /// fixed and only their text view changes.
        /// </summary>
        public static readonly DependencyProperty CodingProperty = DependencyProperty.Register(
                                "Coding", typeof(int), typeof(DataHexTextBox),
                                new PropertyMetadata(0, (sender, e) =>
                                    {
                                        ( sender as DataHexTextBox) .ChangeEncodingType();
                                    }));

        public DataHexTextBox()
        {
            InitializeComponent();
        }

        public int Coding
        {
            get
            {
                return (int)GetValue(CodingProperty);
            }
            set
            {
                SetValue(CodingProperty, value);               
            }
        }

        /// <summary>
        /// The getter reads only the hex box; the setter changes both boxes together.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.txtHex.IsReadOnly;
            }
            set
            {
                this.txtHex.IsReadOnly = value; 
                this.txtText.IsReadOnly = value;
            }
        }

        public string HexText
        {
            get
            {
                return this.txtHex.Text;
            }
            set
            { 
                this.txtHex.Text = value;
            }
        }

        public string Text
        {
            get
            {
                return this.txtText.Text;
            }
            set
            {
                this.txtText.Text = value;
            }
        }

        /// <summary>
        /// The bytes come from the hex box, which is the source that the text view and the encoding
        /// changes are decoded from.
        /// </summary>
        public byte[] GetHexData()
        {
            return txtHex.GetHexData();
        }

        /// <summary>
        /// Both boxes get the same limit. Zero turns undo off, and any other value turns it back
        /// on.
        /// </summary>
        public void SetUndo(int undoTime)
        {
            txtHex.UndoLimit = undoTime;
            this.txtText.UndoLimit = undoTime;

            if (undoTime == 0)
            {
                this.txtText.IsUndoEnabled = false;
                txtHex.IsUndoEnabled = false;
            }
            else
            { 
                this.txtText.IsUndoEnabled = true;
                this.txtHex.IsUndoEnabled = true;
            }
        }

        public void AppendText( string data )
        {
            // Handlers are detached so that appending to one box does not make the other box's
            // handler rewrite it.
            this.txtHex.TextChanged -= txtHex_TextChanged; 
            this.txtText.TextChanged -= txtText_TextChanged;

            // The string is encoded with the current encoding, and the dashes from BitConverter
            // become spaces. For example, "AB" in ASCII becomes "41 42".
            string hex = BitConverter.ToString(GetEncoding().GetBytes(data)).Replace("-", " ");

            this.txtHex.AppendText(hex);
            this.txtText.AppendText(data);

            this.txtHex.TextChanged += txtHex_TextChanged;
            this.txtText.TextChanged += txtText_TextChanged;
            data = null;
        }

        /// <summary>
        /// Only the first len bytes of data are used, both for the hex and for the decoded text.
        /// </summary>
        public void AppendHexText(byte[] data, int len)
        {
            this.txtHex.TextChanged -= txtHex_TextChanged;
            this.txtText.TextChanged -= txtText_TextChanged;

            string hex = BitConverter.ToString(data, 0, len).Replace("-", " ");
            // A space is added when the hex box does not already end in a space or a line break,
            // so "41 42" followed by 0x43 becomes "41 42 43". AppendEnter leaves a trailing '\n',
            // so no space is added at the start of a line.
            if (this.txtHex.Text.Length > 0)
            {
                if (this.txtHex.Text[this.txtHex.Text.Length - 1].ToString() != " " && this.txtHex.Text[this.txtHex.Text.Length - 1] != '\n')
                {
                    this.txtHex.AppendText(" ");
                }
            }

            string text = GetEncoding().GetString(data, 0, len);
            // Trimming happens before appending. Example: with 8005 characters and a 10-character
            // chunk, the first 10 characters are removed, leaving 7995, and the append brings the
            // total back to 8005. A chunk at least as long as the current text clears the box.
            if (txtText.Text.Length > 8000)
            { 
                if (txtText.Text.Length > text.Length)
                {
                    this.txtText.Text = this.txtText.Text.Remove(0, text.Length);
                }
                else 
                {
                    this.txtText.Text = this.txtText.Text.Remove(0, this.txtText.Text.Length);
                }
                
                // The hex box is rebuilt from the remaining text re-encoded, not from the bytes
                // originally received.
                this.txtHex.Text = BitConverter.ToString(GetEncoding().GetBytes(this.txtText.Text)).Replace("-", " ");
                GC.Collect();
            }
            this.txtHex.AppendText(hex);
            this.txtText.AppendText(text);

            this.txtHex.TextChanged += txtHex_TextChanged;
            this.txtText.TextChanged += txtText_TextChanged;
            data = null;
        }

        /// <summary>
        /// Both boxes get CRLF, so the two views break lines at the same point.
        /// </summary>
        public void AppendEnter()
        {
            this.txtHex.TextChanged -= txtHex_TextChanged;
            this.txtText.TextChanged -= txtText_TextChanged;

            this.txtHex.AppendText("\r\n");
            this.txtText.AppendText("\r\n");

            this.txtHex.TextChanged += txtHex_TextChanged;
            this.txtText.TextChanged += txtText_TextChanged;
        }

        public void ScrollToEnd()
        {
            this.txtText.ScrollToEnd();
            this.txtHex.ScrollToEnd();
        }

        /// <summary>
        /// A user edit in the text box is re-encoded in full, and the hex box is replaced with the
        /// result.
        /// </summary>
        private void txtText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.txtHex.TextChanged -= txtHex_TextChanged;

            byte[] data = GetEncoding().GetBytes(this.txtText.Text);
            this.txtHex.Text = BitConverter.ToString(data).Replace("-", " ");
            data = null;

            this.txtHex.TextChanged += txtHex_TextChanged;
        }

        /// <summary>
        /// The text box is replaced with the decoded bytes of the whole hex box. Its own handler is
        /// detached first, so the hex box is not rewritten while the user types.
        /// </summary>
        private void txtHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.txtText.TextChanged -= txtText_TextChanged;
           
            byte[] data = GetHexData();
            this.txtText.Text = GetEncoding().GetString(data);
            data = null;

            this.txtText.TextChanged += txtText_TextChanged;
        }

        private void ChangeEncodingType()
        {
            this.txtText.TextChanged -= txtText_TextChanged;

            byte[] data = GetHexData();
            this.txtText.Text = GetEncoding().GetString(data);
            data = null;

            this.txtText.TextChanged += txtText_TextChanged;
        }

        /// <summary>
        /// GBK is the fallback. Any Coding value that does not match ASCII, Unicode or UTF8 in
        /// CodingType decodes as GBK.
        /// </summary>
        private Encoding GetEncoding()
        {
            Encoding _encode = Encoding.GetEncoding("GBK");

            CodingType type = (CodingType)Coding;
            switch (type)
            {
                case CodingType.ASCII:
                    _encode = Encoding.ASCII;
                    break;
                case CodingType.Unicode:
                    _encode = Encoding.Unicode;
                    break;
                case CodingType.UTF8:
                    _encode = Encoding.UTF8;
                    break;
            }

            return _encode;

        }        
    }
}
