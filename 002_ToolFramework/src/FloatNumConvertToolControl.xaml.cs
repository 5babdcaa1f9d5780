/*
 * Converts between a decimal number and the hexadecimal bytes of its single- and double-precision
 * IEEE 754 forms. DecimalString holds the bound decimal text. btnToHex_Click fills both hex boxes
 * from it, and the two reverse handlers each parse one hex box back into DecimalString.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tool.Framework
{
    /// <summary>
    /// FloatNumConvertToolControl.xaml 的交互逻辑
    /// </summary>
    public partial class FloatNumConvertToolControl : UserControl
    {
        #region Property
        public static readonly DependencyProperty DecimalStringProperty =
           DependencyProperty.Register("DecimalString", typeof(string), typeof(FloatNumConvertToolControl),
               new UIPropertyMetadata(""));

        public string DecimalString
        {
            get { return (string)GetValue(DecimalStringProperty); }
            set { SetValue(DecimalStringProperty, value); }
        }
        #endregion

        #region Constructor
        public FloatNumConvertToolControl()
        {
            InitializeComponent();        
        }
        #endregion

        #region Command
        private void btnToHex_Click(object sender, RoutedEventArgs e)
        {
            float singleFloatNum;
            if (float.TryParse(this.DecimalString, out singleFloatNum))
            {
                // BitConverter gives bytes in the machine's order, and reversing them puts the
                // most significant byte first on little-endian machines, so 1.0 becomes 3F 80 00
                // 00. Text that fails to parse leaves the box unchanged.
                txtSingleFloatHexString.Text = Output.ToHexString( BitConverter.GetBytes( singleFloatNum).Reverse().ToArray(),"");
            }

            double doubleFloatNum;
            // Parsed separately, so the double box holds the full-precision value rather than the
            // widened float.
            if (double.TryParse(this.DecimalString, out doubleFloatNum))
            {
                txtDoubleFloatHexString.Text = Output.ToHexString(BitConverter.GetBytes(doubleFloatNum).Reverse().ToArray(), "");
            }
        }

        private void btnToDecimal_Click(object sender, RoutedEventArgs e)
        {
            // Stays 0 when the hex text is invalid or shorter than four bytes, so any failure
            // shows 0 instead of an error.
            float result=0;

            try
            {
                // Reversed back into machine order before decoding; when there are more than four
                // bytes, only the first four after reversal are read.
                byte[] bytes = Output.HexStringToBytes(txtSingleFloatHexString.Text).Reverse().ToArray();
                result = BitConverter.ToSingle(bytes, 0);
            }
            catch (Exception)
            {
            }
            
            DecimalString = result.ToString();
        }

       
        private void btnDHexToDecimal_Click(object sender, RoutedEventArgs e)
        {
            double result = 0;

            try
            {
                byte[] bytes = Output.HexStringToBytes(txtDoubleFloatHexString.Text).Reverse().ToArray();
                result = BitConverter.ToDouble(bytes, 0);
            }
            catch (Exception)
            {
            }

            DecimalString = result.ToString();
        }
        #endregion
    }
}
