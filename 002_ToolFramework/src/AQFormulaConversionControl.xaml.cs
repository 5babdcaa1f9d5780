/*
 * Converts an analogue reading into an engineering value by linear interpolation between a chosen
 * analogue range and an engineering range typed into text boxes. AQRangeList and SelectedAQRange
 * are dependency properties that bind a list of AQRange items and the chosen one.
 * btnConversion_Click reads the chosen range and three text boxes, then writes the result to
 * txtEQValue. AQRange holds a start, an end and a unit, and raises PropertyChanged on every set so
 * bound views refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tool.Framework
{
    /// <summary>
    /// AQFormulaConversionControl.xaml 的交互逻辑
    /// </summary>
    public partial class AQFormulaConversionControl : UserControl
    {
        #region Property

        /// <summary>
        /// Registered with a null default, so the list stays null until a binding or a caller sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty AQRangeListProperty =
            DependencyProperty.Register("AQRangeList", typeof(ObservableCollection<AQRange>), typeof(AQFormulaConversionControl),
                new UIPropertyMetadata(null));

        public ObservableCollection<AQRange> AQRangeList
        {
            get { return (ObservableCollection<AQRange>)GetValue(AQRangeListProperty); }
            set { SetValue(AQRangeListProperty, value); }
        }

        /// <summary>
        /// Null until a range is picked; btnConversion_Click refuses to convert while it is null.
        /// </summary>
        public static readonly DependencyProperty SelectedAQRangeProperty =
            DependencyProperty.Register("SelectedAQRange", typeof(AQRange), typeof(AQFormulaConversionControl),
                new UIPropertyMetadata(null));

        public AQRange SelectedAQRange
        {
            get { return (AQRange)GetValue(SelectedAQRangeProperty); }
            set { SetValue(SelectedAQRangeProperty, value); }
        }
        #endregion

        #region Constructor
        public AQFormulaConversionControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Command


        /// <summary>
        /// Checks input in a fixed order and stops at the first failure with a localized message:
        /// range selection, engineering start, engineering end, then analogue value. The output box
        /// is written only after all four checks pass.
        /// </summary>
        private void btnConversion_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedAQRange == null)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("AQFormulaConversionControl.PleaseSelectAnalogueRange", this));
                return;
            }
            // Parsed with the current culture, since TryParse is given no format provider.
            double engineeringRangeStart;
            if (double.TryParse(((TextBox)txtEQRangeStart).Text, out engineeringRangeStart) == false)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("AQFormulaConversionControl.EngineeringRangeStartError", this));
                return;
            }
            double engineeringRangeEnd;
            if (double.TryParse(((TextBox)txtEQRangeEnd).Text, out engineeringRangeEnd) == false)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("AQFormulaConversionControl.EngineeringRangeEndError", this));
                return;
            }

            double AQvalue;
            if (!double.TryParse(((TextBox)txtAQValue).Text, out AQvalue))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("AQFormulaConversionControl.AnalogueValueError", this));
                return;
            }

            // Stays 0.0 in every case the formula does not reach, so an out-of-range reading, a
            // zero-width analogue range or a zero-width engineering range all show 0.
            double EQvalue = 0.0;
            // Accepts a value between Start and End in either order, so a descending range such as
            // 20 to 4 is handled like 4 to 20.
            if ((AQvalue >= SelectedAQRange.Start && AQvalue <= SelectedAQRange.End) ||
               (AQvalue >= SelectedAQRange.End && AQvalue <= SelectedAQRange.Start))
            {
                //模拟量的百分比
                double AQvaluePercent = 0.0;
                // Guards the division below; a range whose Start equals End would otherwise give
                // infinity or NaN.
                if (SelectedAQRange.End - SelectedAQRange.Start != 0)
                {
                    // Fraction of the way from Start to End. For range 4 to 20 and value 12:
                    // (12-4)/(20-4) = 0.5. For a descending range 20 to 4, both differences are
                    // negative and the fraction is again between 0 and 1.
                    AQvaluePercent = (AQvalue - SelectedAQRange.Start) / (SelectedAQRange.End - SelectedAQRange.Start);

                    //根据百分比求出工程值
                    if (engineeringRangeEnd - engineeringRangeStart != 0)
                    {
                        // Maps the fraction onto the engineering range. With start 0, end 100 and
                        // fraction 0.5 the result is 50. A reversed range 100 to 0 gives 100 +
                        // (-100)*0.5 = 50 as well.
                        EQvalue = engineeringRangeStart + (engineeringRangeEnd - engineeringRangeStart) * AQvaluePercent;
                    }
                }
            }
            
            ((TextBox)txtEQValue).Text = EQvalue.ToString();
        }
        #endregion        
    }

    /// <summary>
    /// 模拟量量程
    /// </summary>
    public class AQRange : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields; Start and End are not kept in any order, and ToString prints them as
        /// stored.
        /// </summary>
        double m_Start;
        double m_End;
        string m_Unit;
        public double Start
        {
            get
            {
                return m_Start;
            }
            set
            {
                m_Start = value;
                OnPropertyChanged("Start");
            }
        }

        public double End
        {
            get
            {
                return m_End;
            }
            set
            {
                m_End = value;
                OnPropertyChanged("End");
            }
        }

        public string Unit
        {
            get
            {
                return m_Unit;
            }
            set
            {
                m_Unit = value;
                OnPropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Prints start, a hyphen, end, then unit: Start 4, End 20 and Unit mA give 4-20mA. A null
        /// unit adds nothing.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}{2}", m_Start, m_End, m_Unit);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. It fires on every set, even when
        /// the value is unchanged.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
    }
}
