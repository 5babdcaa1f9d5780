/*
 * Provides a WPF date-time entry control made of a read-only text box that is edited block by
 * block through a BlockManager, an optional check box on its left, and a button that drops down a
 * Calendar in a Popup. The constructor builds the visual parts from a XAML template parsed in
 * code, wires every event, and then creates the BlockManager from FormatString. Every later change
 * to Format or DateTimeFormat replaces that manager. EditingDateTime is the single stored value
 * and binds two-way. Keyboard, mouse wheel, calendar clicks and popup closing all write it and
 * then call Render on the manager. The calendar supplies only the date part, and the time of day
 * is carried over from the current value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace LanraBex.Windows.Controls
{
    [System.ComponentModel.DefaultBindingProperty("Value")]
    public class TimePickerExtender : Control 
    {
        #region 私有变量

        CheckBox m_checkBox;                // 紧靠在文本框控件左侧的CheckBox控件
        internal TextBox m_textBox;         // 显示时间文本
        Button m_button;                    // 弹出日期选择窗口
        Popup m_popUp;                      // 弹出的日期选择窗口
        StackPanel m_stackPanel;            // 日历和选择工具条的容器
        Calendar m_calendar;                // 显示日历的控件
        /// <summary>
        /// Rebuilt whenever Format or DateTimeFormat changes; the key, wheel and focus handlers
        /// below all delegate block selection and stepping to whichever instance is current.
        /// </summary>
        BlockManager _blockManager;         // 块块管理类

        private bool m_showCheckBox;        // 是否显示CheckBox
        private DateTimePickerFormat _format;          // 时间格式

        #endregion

        #region 公开属性

        /// <summary>
        /// 是否显示紧靠文本框控件左侧的CheckBox。
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public bool ShowCheckBox
        {
            // Hiding the check box also forces Checked to true, which through the shared
            // Checked/Unchecked handler re-enables the text box, so a hidden box cannot leave the
            // control disabled.
            set
            {
                m_showCheckBox = value;
                if (m_showCheckBox)
                {
                    m_checkBox.Visibility = Visibility.Visible;
                }
                else
                {
                    m_checkBox.Visibility = Visibility.Collapsed;
                    Checked = true;
                }
            }
            get
            {
                return m_showCheckBox;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示是否显示编辑框中往右的按钮，默认按钮被隐藏
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public bool ShowDropDown
        {
            // Only Visible reads as shown; Hidden and Collapsed both read as false.
            get
            {
                if (this.m_button.Visibility != Visibility.Visible)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                if (value)
                {
                    m_button.Visibility = Visibility.Visible;
                }
                else
                {
                    m_button.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 获取或设置 日历显示
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public CalendarMode DisplayMode
        {
            // Passes straight through to the drop-down calendar; DisplayDatePopup and
            // SynchronizationDisplayMode also set this mode before the popup opens.
            get
            {
                return this.m_calendar.DisplayMode;
            }
            set
            {
                this.m_calendar.DisplayMode = value;
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示是TimePickerExtender控件中CheckBox是否被选中
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public bool Checked
        {
            get
            {
                // A null (indeterminate) IsChecked reads as unchecked.
                return this.m_checkBox.IsChecked == null ? false : this.m_checkBox.IsChecked.Value;
            }
            set
            {
                this.m_checkBox.IsChecked = value;
            }
        }

        /// <summary>
        /// 时间的格式
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        string FormatString
        {
            // Maps the Format choice to the pattern the BlockManager is built from; Custom with a
            // null or empty DateTimeFormat, and any value not listed, fall back to
            // m_defaultFormat.
            get
            {
                switch (this.Format)
                {
                    case DateTimePickerFormat.Long:
                        return "dddd, MMMM dd, yyyy";
                    case DateTimePickerFormat.Short:
                        return "M/d/yyyy";
                    case DateTimePickerFormat.Time:
                        return "h:mm:ss tt";
                    case DateTimePickerFormat.Custom:
                        if (string.IsNullOrEmpty(this.DateTimeFormat))
                        {
                            return m_defaultFormat;
                        }
                        else
                        {
                            return this.DateTimeFormat;
                        }
                    default:
                        return m_defaultFormat;
                }
            }
        }

        /// <summary>
        /// Starts equal to m_defaultFormat, so Custom before any format is assigned and the default
        /// case produce the same pattern.
        /// </summary>
        string _customFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// 获取或设置时间显示的格式字符串
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public string DateTimeFormat
        {
            get
            {
                return this._customFormat;
            }
            // The calendar mode is resynchronised first, which only has an effect when Format is
            // Custom, then a new BlockManager is built; while Format is not Custom, FormatString
            // ignores the stored pattern until Format becomes Custom.
            set
            {
                this._customFormat = value;
                SynchronizationDisplayMode(_customFormat);
                this._blockManager = new BlockManager(this, this.FormatString);
            }
        }

        /// <summary>
        /// 获取或设置时间显示的格式
        /// </summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public DateTimePickerFormat Format
        {
            get
            {
                return this._format;
            }
            // Replaces the block manager but does not resynchronise the calendar mode;
            // m_button_Click does that before each drop-down.
            set
            {
                this._format = value;
                this._blockManager = new BlockManager(this, this.FormatString);
            }
        }


        ///<summary>
        ///  获取或设置时间控件的时间
        ///</summary>
        [System.ComponentModel.Category("TimePickerExtender")]
        public DateTime EditingDateTime
        {
            get
            {
                return (DateTime)this.GetValue(EditingDateTimeProperty);
            }
            // Only writes through this wrapper move the calendar's DisplayDate; a binding or a
            // direct SetValue updates the dependency property and reaches only OnValueChanged.
            set
            {
                this.SetValue(EditingDateTimeProperty, value);
                this.m_calendar.DisplayDate = value;
            }
        }
        /// <summary>
        /// The default DateTime.Now is evaluated once when the type's static fields are
        /// initialised, so every new instance starts at that same moment; two-way binding with
        /// PropertyChanged updates pushes each edit to the bound source at once.
        /// </summary>
        public static readonly DependencyProperty EditingDateTimeProperty =
               DependencyProperty.Register("EditingDateTime", typeof(DateTime), typeof(TimePickerExtender),
                   new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                   new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(CoerceValue), true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
        /// <summary>
        /// 值发生修改
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimePickerExtender)._blockManager.Render();
        }

        /// <summary>
        /// 值修改
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceValue(DependencyObject d, object value)
        {
            // Coercion accepts every value unchanged.
            return value;
        }

        /// <summary>
        /// Because EditingDateTime is a non-nullable DateTime, dt always has a value here and this
        /// property returns EditingDateTime.
        /// </summary>
        internal DateTime InternalValue
        {
            get
            {
                DateTime? dt = this.EditingDateTime;
                if (dt != null)
                {
                    return (dt as DateTime?).Value;
                }
                return DateTime.MinValue;
            }
        }
        #endregion
        /// <summary>
        /// Field initialisers run before the constructor body, so this fallback exists before the
        /// first BlockManager is built.
        /// </summary>
        string m_defaultFormat = "yyyy-MM-dd HH:mm:ss";
        #region 构造函数
        /// <summary>
        /// Initializ runs first so the template parts and the calendar exist before the
        /// BlockManager is created and before any property setter dereferences them.
        /// </summary>
        public TimePickerExtender()
        {
            Initializ();
            _blockManager = new BlockManager(this, this.FormatString);
        }
        #endregion
        #region 私有函数
        private void Initializ()
        {
            // The template is applied inside the constructor so FindName can resolve the named
            // parts at once; the names must match those in GetTemplate, or the casts yield null
            // and the lines that follow throw.
            this.Template = GetTemplate();
            this.ApplyTemplate();
            this.m_checkBox = Template.FindName("checkBox", this) as CheckBox;
            this.m_textBox = Template.FindName("textBox", this) as System.Windows.Controls.TextBox;
            this.m_button = Template.FindName("button", this) as Button;
            this.m_button.Cursor = Cursors.Hand;
            this.m_button.Click += new RoutedEventHandler(m_button_Click);

            // The calendar, its StackPanel host and the Popup are built in code;
            // calendar_SelectedDatesChanged relies on exactly this Calendar, StackPanel, Popup
            // parent chain to close the drop-down.
            this.m_calendar = new Calendar();
            this.m_calendar.BorderBrush = Brushes.Gray;
            this.m_calendar.Height = 165;
            this.m_calendar.Margin = new Thickness(0);

            this.m_stackPanel = new StackPanel();
            this.m_stackPanel.Background = Brushes.Transparent;
            this.m_stackPanel.Children.Add(this.m_calendar);

            this.m_popUp = new Popup();
            // With StaysOpen false a click outside closes the popup, and every close runs
            // m_popUp_Closed.
            this.m_popUp.StaysOpen = false;
            this.m_popUp.AllowsTransparency = true;
            this.m_popUp.PopupAnimation = PopupAnimation.Slide;
            this.m_popUp.PlacementTarget = this.m_textBox;
            this.m_popUp.Placement = PlacementMode.Bottom;
            this.m_popUp.Child = this.m_stackPanel;

            // The check box starts hidden and checked, so the text box starts enabled; Checked and
            // Unchecked share one handler that copies the state to IsEnabled.
            this.m_checkBox.Visibility = Visibility.Collapsed;
            this.m_checkBox.IsChecked = true;
            this.m_checkBox.Checked += new RoutedEventHandler(_checkBox_Checked);
            this.m_checkBox.Unchecked += new RoutedEventHandler(_checkBox_Checked);

            this.MouseWheel += new MouseWheelEventHandler(Dameer_MouseWheel);
            // The control itself takes no focus, so keyboard focus lands on the inner text box
            // whose key handler does the editing.
            this.Focusable = false;

            // 设置TextBox样式
            this.m_textBox.Cursor = Cursors.Arrow;
            this.m_textBox.AllowDrop = false;
            this.m_textBox.BorderBrush = Brushes.Gray;
            this.m_textBox.BorderThickness = new Thickness(1);
            this.m_textBox.GotFocus += new RoutedEventHandler(_textBox_GotFocus);
            this.m_textBox.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(_textBox_PreviewMouseUp);
            this.m_textBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(_textBox_PreviewKeyDown);
            this.m_textBox.ContextMenu = null;
            this.m_textBox.IsEnabled = Checked;
            // The text box is read-only with no caret or context menu; every edit goes through
            // _textBox_PreviewKeyDown and the block manager rather than typed text.
            this.m_textBox.IsReadOnly = true;
            this.m_textBox.IsReadOnlyCaretVisible = false;

            this.m_calendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>(calendar_SelectedDatesChanged);
            // This tunnelling preview runs before the calendar handles the bubbling mouse-up,
            // letting CalendarPreviewMouseUp decide whether a month or year click ends the pick.
            this.m_calendar.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(CalendarPreviewMouseUp);

            this.m_popUp.MouseLeave += new System.Windows.Input.MouseEventHandler(_popUp_MouseLeave);
            this.m_popUp.Closed += new EventHandler(m_popUp_Closed);
            this.LostFocus += new RoutedEventHandler(TimePickerExtender_LostFocus);
        }

        /// <summary>
        /// Runs on every close, whether from a date pick, mouse leave, a click outside, a key press
        /// or the button. It sets the date part from the calendar's DisplayDate and keeps the
        /// current hour, minute and second, so even a close without a pick rewrites the value with
        /// the displayed day.
        /// </summary>
        void m_popUp_Closed(object sender, EventArgs e)
        {
            Checked = true;
            DateTime day = m_calendar.DisplayDate;
            EditingDateTime = new DateTime(day.Year, day.Month, day.Day, InternalValue.Hour, InternalValue.Minute, InternalValue.Second);
            _blockManager.Render();
        }

        void TimePickerExtender_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Syncs the mode, the highlighted SelectedDate and the DisplayDate to the current value
        /// before toggling, so the popup opens on the day being edited; a second click closes it,
        /// which runs m_popUp_Closed.
        /// </summary>
        void m_button_Click(object sender, RoutedEventArgs e)
        {
            this.SynchronizationDisplayMode(this._customFormat);
            this.m_calendar.SelectedDate = this.EditingDateTime;
            this.m_calendar.DisplayDate = Convert.ToDateTime(this.EditingDateTime);
            m_popUp.IsOpen = !m_popUp.IsOpen;
        }

        /// <summary>
        /// Leaving the popup with the mouse closes it, which commits the calendar's DisplayDate
        /// through m_popUp_Closed.
        /// </summary>
        private void _popUp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Popup)sender).IsOpen = false;
        }
        /// <summary>
        /// 禁止输入不是数字的内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _dateTimeUpDown_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The two accepted ranges are the same ones _textBox_PreviewKeyDown turns into digit
            // offsets; every other key is marked handled and dropped.
            byte n = (byte)e.Key;
            if ((n >= 34 && n <= 43) || (n >= 74 && n <= 83))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 值改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _dateTimeUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The new value is rebuilt field by field, which drops any sub-second part, before the
            // manager renders it.
            this.Checked = true;    // 设值状态
            DateTime dt = (DateTime)e.NewValue;
            this.EditingDateTime = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            _blockManager.Render();
        }
        /// <summary>
        /// CheckBox事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _checkBox_Checked(object sender, RoutedEventArgs e)
        {
            // An unchecked box disables the text box, so it takes no focus or key input until the
            // box is checked again.
            this.m_textBox.IsEnabled = Checked;
        }

        /// <summary>
        /// 滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dameer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any negative delta steps the selected block down by one and any other delta, zero
            // included, steps it up by one, whatever the size of the wheel turn.
            _blockManager.Change(e.Delta < 0 ? -1 : 1, true);  //滚动事件一次一次快速进行
        }

        /// <summary>
        /// 得到焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _blockManager.ReSelect();
        }

        /// <summary>
        /// 弹起鼠标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _textBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The release point is tested against the text box bounds, so a press that ends
            // outside neither re-selects a block nor opens the calendar.
            Point p = Mouse.GetPosition(this.m_textBox);
            if (!(p.X < 0 || p.X > this.m_textBox.ActualWidth || p.Y < 0 || p.Y > this.m_textBox.ActualHeight))
            {
                _blockManager.ReSelect();
                DisplayDatePopup();
            }
        }

        /// <summary>
        /// 弹出显示
        /// </summary>
        private void DisplayDatePopup()
        {
            // Any exception from reading the block or opening the popup is caught and discarded,
            // leaving the popup in whatever state it had reached.
            try
            {
                // The calendar view follows the selected block's pattern: y opens Decade view, M
                // opens Year view, d opens Month view, and any other block closes the popup. The
                // checks are case-sensitive and run in order, so y wins over M and M wins over d.
                Block x = _blockManager.m_selectedBlock;
                if (x != null)
                {
                    string s = this.m_textBox.Text.Substring(x.Index, x.Length);
                    if (x.Pattern.Contains('y'))
                    {
                        m_calendar.SelectedDate = EditingDateTime;
                        DisplayMode = CalendarMode.Decade;
                        this.m_popUp.IsOpen = true;
                    }
                    else if (x.Pattern.Contains('M'))
                    {
                        m_calendar.SelectedDate = EditingDateTime;
                        DisplayMode = CalendarMode.Year;
                        this.m_popUp.IsOpen = true;
                    }
                    else if (x.Pattern.Contains('d'))
                    {
                        m_calendar.SelectedDate = EditingDateTime;
                        DisplayMode = CalendarMode.Month;
                        this.m_popUp.IsOpen = true;
                    }
                    else
                    {
                        m_popUp.IsOpen = false;
                    }
                }
            }
            catch (Exception err)
            { }
        }

        private void _textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Closing first means an open calendar commits its DisplayDate through m_popUp_Closed
            // before the key changes a block.
            this.m_popUp.IsOpen = false; //修改块时关闭弹出窗口
            byte n = (byte)e.Key;
            if (e.Key == Key.Left)
            {
                _blockManager.Left();
            }
            else if (e.Key == Key.Right)
            {
                _blockManager.Right();
            }
            else if (e.Key == Key.Up)
            {
                _blockManager.Change(1, true);
            }
            else if (e.Key == Key.Down)
            {
                _blockManager.Change(-1, true);
            }

            // Subtracting the first value of each range gives an offset from 0 to 9, passed to the
            // manager as the digit typed; for example 36 gives ChangeValue(2), and 76 gives the
            // same.
            if (n >= 34 && n <= 43)
            {
                _blockManager.ChangeValue(n - 34);
            }

            if (n >= 74 && n <= 83)
            {
                _blockManager.ChangeValue(n - 74);
            }

            // Every key except Tab is consumed, so the read-only box never receives it while Tab
            // can still move focus out of the control.
            if (e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closing the popup runs m_popUp_Closed, which writes the calendar's DisplayDate. The
        /// picked day then overwrites that with the existing time of day, so a value at 14:30:05
        /// keeps 14:30:05 on the new day. A deselection with no added items only closes the popup.
        /// </summary>
        void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            Checked = true;
            (((Popup)((StackPanel)((Calendar)sender).Parent).Parent)).IsOpen = false;

            if (e.AddedItems.Count == 0)
            {
                return;
            }
            DateTime day = (DateTime)e.AddedItems[0];
            EditingDateTime = new DateTime(day.Year, day.Month, day.Day, InternalValue.Hour, InternalValue.Minute, InternalValue.Second);
            _blockManager.Render();
        }

        /// <summary>
        /// Attached from CalendarPreviewMouseUp to header or numeric buttons; it moves the calendar
        /// to Year view.
        /// </summary>
        void PART_HeaderButtonte_Click(object sender, RoutedEventArgs e)
        {
            m_calendar.DisplayMode = CalendarMode.Year;
        }

        #region 同步日期类型

        /// <summary>
        /// Walks up the visual tree from the clicked element and returns the first CalendarButton
        /// ancestor, or null when there is none.
        /// </summary>
        DependencyObject GetParent(DependencyObject e)
        {
            var parent = VisualTreeHelper.GetParent(e);
            while ((parent != null) && (!(parent is CalendarButton)))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        /// <summary>
        /// Only sets flags to true and never back to false, so callers start them at false. The
        /// search ignores case, so the minute pattern m also sets month: HH:mm:ss gives month true
        /// with year and day false.
        /// </summary>
        void GetDatePart(string format, ref bool year, ref bool month, ref bool day)
        {
            if (format.IndexOf("y", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                year = true;
            }
            if (format.IndexOf("M", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                month = true;
            }
            if (format.IndexOf("d", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                day = true;
            }
            // If time, use DisplayMode == CalendarMode.Month as Original DatePicker
        }

        /// <summary>
        /// Only Custom formats change the view: year, month and day give Month, year with month
        /// gives Year, year alone gives Decade, and anything else gives Month. With the default
        /// custom pattern all three flags are set, so the calendar shows days.
        /// </summary>
        void SynchronizationDisplayMode(string format)
        {
            if (this.Format.Equals(DateTimePickerFormat.Custom))
            {
                bool year = false;
                bool month = false;
                bool day = false;

                GetDatePart(_customFormat, ref year, ref month, ref day);

                if (year && month && day)
                {
                    this.m_calendar.DisplayMode = CalendarMode.Month;
                    return;
                }
                if (year && month)
                {
                    this.m_calendar.DisplayMode = CalendarMode.Year;
                    return;
                }
                if (year)
                {
                    this.m_calendar.DisplayMode = CalendarMode.Decade;
                    return;
                }

                this.m_calendar.DisplayMode = CalendarMode.Month;
            }
        }

        /// <summary>
        /// For a custom format with year, a click on a month or year cell commits DisplayDate as
        /// the selection and closes the popup, so such formats are picked without choosing a day.
        /// Formats without year drop back to Month view instead.
        /// </summary>
        void CalendarPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var calendar = (Calendar)sender;
            if (this.Format.Equals(DateTimePickerFormat.Custom))
            {
                bool year = false;
                bool month = false;
                bool day = false;
                GetDatePart(_customFormat, ref year, ref month, ref day);

                var p = GetParent(e.OriginalSource as DependencyObject);
                if (p is CalendarButton)
                {
                    if (year && month)
                    {
                        calendar.SelectedDate = calendar.DisplayDate;
                        m_popUp.IsOpen = false;
                        return;
                    }
                    if (year)
                    {
                        calendar.SelectedDate = calendar.DisplayDate;
                        m_popUp.IsOpen = false;
                        return;
                    }
                    this.m_calendar.DisplayMode = CalendarMode.Month;
                    return;
                }

                if (year)
                {
                    if (month)
                    {
                        if (e.OriginalSource is Button)
                        {
                            int x = 0;
                            // A button qualifies if it is named PART_HeaderButtonte or its content
                            // parses as an integer; removing the handler before adding it keeps it
                            // attached once across repeated clicks.
                            if (((Button)e.OriginalSource).Name.Equals("PART_HeaderButtonte", StringComparison.OrdinalIgnoreCase)
                                || int.TryParse(((Button)e.OriginalSource).Content.ToString(), out x))
                            {
                                ((Button)e.OriginalSource).Click -= new RoutedEventHandler(PART_HeaderButtonte_Click);
                                ((Button)e.OriginalSource).Click += new RoutedEventHandler(PART_HeaderButtonte_Click);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Parses the template from inline XAML at run time; checkBox, textBox and button are the
        /// names Initializ looks up, and the button is drawn only as a 16 by 16 image.
        /// </summary>
        private ControlTemplate GetTemplate()
        {
            const string templateXaml = @"
                <ControlTemplate  xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                                  xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">
                    <Border BorderBrush=""Gray"" BorderThickness=""0"" CornerRadius=""1"" >
                        <Grid>
                            <Grid.ColumnDefinitions>
                                <ColumnDefinition Width=""Auto""/>
                                <ColumnDefinition Width=""*""/>
                                <ColumnDefinition Width=""Auto""/>
                            </Grid.ColumnDefinitions>
                            <CheckBox Grid.Column=""0"" Name=""checkBox"" VerticalAlignment=""Center""  HorizontalAlignment=""Left""/>
                            <TextBox Grid.Column=""1"" Name=""textBox"" BorderThickness=""0"" FontSize=""12"" VerticalAlignment=""Center"" />
                            <Button Grid.Column=""2""  Name=""button"" BorderThickness=""0"" MinWidth=""16"" Width=""18"" Height=""18"" HorizontalAlignment=""Right"">
                                <Button.Template>
                                    <ControlTemplate TargetType=""Button"">
                                        <Image Name=""image"" Source=""pack://siteoforigin:,,,/Image/DateTimePicker.ico"" Width=""16"" Height=""16"" HorizontalAlignment=""Center"" />
                                    </ControlTemplate>
                                </Button.Template>
                            </Button>
                        </Grid>
                    </Border>
                </ControlTemplate>";
            return XamlReader.Parse(templateXaml) as ControlTemplate;
        }
        #endregion

        public override string ToString()
        {
            // Uses the default DateTime formatting of the current culture, not FormatString.
            return this.InternalValue.ToString();
        }
    }
}
