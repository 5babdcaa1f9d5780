/*
 * A WPF TextBox subclass that limits typing to fixed-width masks for IP addresses, MAC-style hex
 * groups, times and 32-character hex codes, and to regex-checked integers and decimals. Empty
 * digit positions in the masked types hold '_' placeholders. OnTextChanged rewrites each keystroke
 * so that typed characters overwrite placeholders and deleted ones are replaced by placeholders.
 * Any result that fails Verify is rolled back to the text captured in OnPreviewKeyDown. Two flags
 * keep Text and the bindable Value string in step: m_doTextChangeEvent stops OnTextChanged from
 * reacting to programmatic Text writes, and m_doValueChangedMonitor stops the Value callback from
 * reformatting Text while the control writes Value itself. While the control is focused, edits
 * wait in m_tempValue and reach Value only on focus loss or Return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Threading;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Controls.Editor;


namespace Tool.Framework
{
    /// <summary>
    /// 编辑框，提供格式化输入功能
    /// </summary>
    public class ValueEditor : TextBox
    {
        /// <summary>
        /// 设置可输入的最小值
        /// </summary>
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// The default of -1 means no lower bound: GetMaskValue skips the comparison and the
        /// Numeric tooltip leaves the minimum out. Verify does not read this value, so typing a
        /// number below it is not blocked. When Value is set to an empty string in Numeric mode,
        /// the Value callback uses MinValue if it is positive and "0" otherwise.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(-1));

        /// <summary>
        /// 设置可输入的最大值
        /// </summary>
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// The default of -1 means no upper bound, handled the same way as MinValue: GetMaskValue
        /// skips the check and the tooltip leaves it out. Verify does not reject typed numbers
        /// above it.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(-1));

        /// <summary>
        /// 设置值的输入格式
        /// </summary>
        public ValueCheckType CheckType
        {
            get { return (ValueCheckType)GetValue(CheckTypeProperty); }
            set { SetValue(CheckTypeProperty, value); }
        }

        /// <summary>
        /// Changing the type replaces Text with the empty template of the new type, such as
        /// "___.___.___.___" for IP or "__:__:__" for Time; Numeric, None and every other type get
        /// an empty string. m_doTextChangeEvent is cleared around the write, so OnTextChanged
        /// neither reformats the text nor copies it into Value, and Value keeps its previous
        /// string.
        /// </summary>
        public static readonly DependencyProperty CheckTypeProperty =
            DependencyProperty.Register("CheckType", typeof(ValueCheckType), typeof(ValueEditor), new UIPropertyMetadata(ValueCheckType.None, (sender, e) =>
                {
                    if (e.Property.Name == "CheckType")
                    {
                        ValueEditor edit = sender as ValueEditor;
                        if(edit != null)
                        {
                            try
                            {
                                edit.m_doTextChangeEvent = false;
                                string defaultValue = "";
                                switch (edit.CheckType)
                                {
                                    case ValueCheckType.IP:
                                        defaultValue = edit.m_defaultIPText;
                                        break;
                                    case ValueCheckType.MAC:
                                        defaultValue = edit.m_defaultMACText;
                                        break;
                                    case ValueCheckType.None:
                                        break;
                                    case ValueCheckType.Numeric:
                                        break;
                                    case ValueCheckType.MachineCode:
                                        defaultValue = edit.m_defaultMachineCodeText;
                                        break;
                                    case ValueCheckType.Time:
                                        defaultValue = edit.m_defaultTimeText;
                                        break;

                                    default:
                                        break;
                                }

                                edit.Text = defaultValue;
                            }
                            finally
                            {
                                // Runs even if the Text write throws, so change handling is
                                // switched back on in every case.
                                if (edit != null)
                                {
                                    edit.m_doTextChangeEvent = true;
                                }
                            }
                        }
                    }
                }));

        /// <summary>
        /// 数值位数，设置编辑框可输入数值的最大位数
        /// </summary>
        public int NumberLength
        {
            get { return (int)GetValue(NumberLengthProperty); }
            set { SetValue(NumberLengthProperty, value); }
        }

        /// <summary>
        /// The maximum digit count in Numeric mode. Verify formats the Numeric regex with
        /// NumberLength - 1, so with NumberLength 3 "255" passes and "1000" fails. The default of
        /// 10000 leaves the length effectively unbounded.
        /// </summary>
        public static readonly DependencyProperty NumberLengthProperty =
            DependencyProperty.Register("NumberLength", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(10000));

        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// The maximum number of digits after the decimal point in Double mode. With the default of
        /// 2, "3.14" passes Verify and "3.141" is rejected.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register("Precision", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(2));
         
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Value holds Text with the placeholders stripped and binds two-way by default. Setting it
        /// from outside reformats Text for the current CheckType. Writes made by the control itself
        /// run with m_doValueChangedMonitor cleared and return straight away.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(ValueEditor), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (sender, e) =>
            {
                ValueEditor edit = sender as ValueEditor;
                if (edit != null)
                {
                    if (e.Property.Name == "Value")
                    {
                        try
                        {
                            // The early return still passes through the finally block below, which
                            // turns text handling back on and copies Value into m_tempValue.
                            if (!edit.m_doValueChangedMonitor)
                            {
                                return;
                            }
                            edit.m_doTextChangeEvent = false;
                            string value = edit.Value;
                            // An empty value is replaced by the type's starting text, so the
                            // formatting below always has something to split. The masked types get
                            // their placeholder templates. Numeric gets MinValue if it is positive
                            // and "0" otherwise: MinValue 5 gives "5" and MinValue -1 gives "0".
                            // Double gets "0".
                            if (string.IsNullOrEmpty(value))
                            {
                                switch (edit.CheckType)
                                {
                                    case ValueCheckType.IP:
                                        value = edit.m_defaultIPText;
                                        break;
                                    case ValueCheckType.MAC:
                                        value = edit.m_defaultMACText;
                                        break;
                                    case ValueCheckType.None:
                                        value = "";
                                        break;
                                    case ValueCheckType.Numeric:
                                        value = Convert.ToString(edit.MinValue > 0 ? edit.MinValue : 0);
                                        break;
                                    case ValueCheckType.Double:
                                        value = "0";
                                        break;
                                    case ValueCheckType.MachineCode:
                                        value = edit.m_defaultMachineCodeText;
                                        break;
                                    case ValueCheckType.Time:
                                        value = edit.m_defaultTimeText;
                                        break;
                                    default:
                                        break;
                                }
                            }

                            string text;
                            switch (edit.CheckType)
                            {
                                case ValueCheckType.IP:
                                    string[] ipSections = value.Split(edit.m_IPSeparator);
                                    if (ipSections.Length == 4)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        for (int i = 0; i < ipSections.Length; i++)
                                        {
                                            sb.Append(ipSections[i].PadLeft(3, edit.m_placeHolder));
                                            if (i < ipSections.Length - 1)
                                            {
                                                sb.Append(edit.m_IPSeparator);
                                            }
                                        }
                                        text = sb.ToString();
                                        if (!edit.Verify(text))
                                        {
                                            text = edit.m_defaultIPText;
                                        }
                                    }
                                    else
                                    {
                                        text = edit.m_defaultIPText;
                                    }

                                    // Text is written only when the formatted result differs from
                                    // it, and the write is muted so OnTextChanged does not process
                                    // it as an edit.
                                    if (edit.Text != text)
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = text;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    break;
                                case ValueCheckType.MAC:
                                    // MAC uses the same scheme with six sections padded to width
                                    // 2, so "a.b.c.d.e.f" becomes "_a._b._c._d._e._f". Any other
                                    // section count, or a failed Verify, yields the empty MAC
                                    // template.
                                    string[] macStrings = value.Split(edit.m_MACSeparator);
                                    if (macStrings.Length == 6)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        for (int i = 0; i < macStrings.Length; i++)
                                        {
                                            sb.Append(macStrings[i].PadLeft(2, edit.m_placeHolder));
                                            if (i < macStrings.Length - 1)
                                            {
                                                sb.Append(edit.m_MACSeparator);
                                            }
                                        }
                                        text = sb.ToString();
                                        if (!edit.Verify(text))
                                        {
                                            text = edit.m_defaultMACText;
                                        }
                                    }
                                    else
                                    {
                                        text = edit.m_defaultMACText;
                                    }

                                    if (edit.Text != text)
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = text;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    break;
                                // In None mode the value is copied into Text unchanged.
                                case ValueCheckType.None:
                                    edit.m_doTextChangeEvent = false;
                                    edit.Text = value;
                                    edit.m_doTextChangeEvent = true;
                                    break;
                                case ValueCheckType.Numeric:
                                    // In Numeric and Double mode an invalid value leaves Text as
                                    // it was instead of substituting a default. Value then differs
                                    // from Text until the next edit.
                                    if (edit.Verify(value))
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = value;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    break;
                                case ValueCheckType.Double:
                                    if (edit.Verify(value))
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = value;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    break;
                                case ValueCheckType.MachineCode:
                                    // An invalid machine code is replaced by the 32-placeholder
                                    // template.
                                    if (edit.Verify(value))
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = value;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    else
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = edit.m_defaultMachineCodeText;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    break;
                                case ValueCheckType.Time:
                                    // A time must split on ':' into exactly three parts, each
                                    // padded to width 2: "9:30:0" becomes "_9:30:_0". Any other
                                    // shape falls back to "__:__:__". So does an hour above 23 or
                                    // minutes or seconds above 59, because Verify rejects them.
                                    string[] timeString = value.Split(edit.m_TimeSeparator);
                                    if (timeString.Length == 3)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        for (int i = 0; i < timeString.Length; i++)
                                        {
                                            sb.Append(timeString[i].PadLeft(2, edit.m_placeHolder));
                                            if (i < timeString.Length - 1)
                                            {
                                                sb.Append(edit.m_TimeSeparator);
                                            }
                                        }
                                        text = sb.ToString();
                                        if (!edit.Verify(text))
                                        {
                                            text = edit.m_defaultTimeText;
                                        }
                                    }
                                    else
                                    {
                                        text = edit.m_defaultTimeText;
                                    }

                                    if (edit.Text != text)
                                    {
                                        edit.m_doTextChangeEvent = false;
                                        edit.Text = text;
                                        edit.m_doTextChangeEvent = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        finally
                        {
                            // m_tempValue is synced to Value here. UpdateValue writes only when
                            // Value differs from m_tempValue, so after this sync it cannot push an
                            // older pending edit over a value set from outside.
                            if (edit != null)
                            {
                                edit.m_doTextChangeEvent = true;
                                if (edit.m_tempValue != edit.Value)
                                {
                                    edit.m_tempValue = edit.Value;
                                }
                            }
                        }
                    }
                }
            }));

        /// <summary>
        /// 子网掩码显示
        /// </summary>
        public bool IsSubNetMask
        {
            get { return (bool)GetValue(IsSubNetMaskProperty); }
            set { SetValue(IsSubNetMaskProperty, value); }
        }

        /// <summary>
        /// When true, IP text is checked against m_subNetMask instead of the IP pattern, and the
        /// out-of-range tooltip always uses the ValueEditor.ValidIPRange2 key.
        /// </summary>
        public static readonly DependencyProperty IsSubNetMaskProperty =
            DependencyProperty.Register("IsSubNetMask", typeof(bool), typeof(ValueEditor), new UIPropertyMetadata(false));

        /// <summary>
        /// 自定义输入格式
        /// </summary>
        public string Pattern
        {
            get
            {
                return m_pattern;
            }
            set
            {
                m_pattern = value;
            }
        }

        /// <summary>
        /// One regex per CheckType, filled in the constructor; Verify looks it up by the current
        /// CheckType.
        /// </summary>
        private Dictionary<ValueCheckType, string> m_patterns;
        private string m_pattern;
        /// <summary>
        /// Text as it stood when the last key went down. OnTextChanged restores it when an edit
        /// fails Verify.
        /// </summary>
        private string m_oldText;
        /// <summary>
        /// The key of the last key-down. It tells typing apart from Back, Delete and the separator
        /// keys when the caret is corrected.
        /// </summary>
        private Key m_inputKey;
        /// <summary>
        /// While false, OnTextChanged does nothing at all, including its Value sync. Programmatic
        /// Text writes made in that state are neither formatted nor checked.
        /// </summary>
        private bool m_doTextChangeEvent = true;
        /// <summary>
        /// The placeholder-free text of the latest edit. It is written into Value by UpdateValue,
        /// or straight away by OnTextChanged when the control is not focused.
        /// </summary>
        private string m_tempValue;
        /// <summary>
        /// While false, the Value property callback returns at once, so Value writes made by this
        /// control do not reformat Text.
        /// </summary>
        private bool m_doValueChangedMonitor = true;

        /// <summary>
        /// Four '.'-separated fields, each 0–255, with '_' allowed in any digit position. A field
        /// may be one, two or three characters long, and a two-character field cannot start with 0.
        /// </summary>
        private readonly string m_subNetMask = @"^([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))(\.([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))){3}$";

        private bool m_isManualValueInited;

        // For IP Input
        private readonly char m_IPSeparator = '.';
        // For MAC Input
        private readonly char m_MACSeparator = '.';
        // For Time Input
        private readonly char m_TimeSeparator = ':';
        /// <summary>
        /// Marks empty digit positions in the masked formats. It is removed from Text to form
        /// Value, except in MachineCode mode, where each one becomes a space.
        /// </summary>
        private readonly char m_placeHolder = '_';

        /// <summary>
        /// Empty templates built in the constructor and used as defaults and fallbacks:
        /// "___.___.___.___", "__.__.__.__.__.__", "__:__:__" and 32 underscores.
        /// </summary>
        private readonly string m_defaultIPText;
        private readonly string m_defaultMACText;
        private readonly string m_defaultMachineCodeText;
        private readonly string m_defaultTimeText;

        public ValueEditor()
            : base()
        {
            m_defaultIPText = string.Format("___{0}___{0}___{0}___", m_IPSeparator);
            m_defaultMACText = string.Format("__{0}__{0}__{0}__{0}__{0}__", m_MACSeparator);
            m_defaultTimeText = string.Format("__{0}__{0}__", m_TimeSeparator);
            // Padding the one-character string "_" to a width of 32 gives 32 underscores.
            m_defaultMachineCodeText = m_placeHolder.ToString().PadLeft(32, m_placeHolder);
            
            Pattern = "";
            m_patterns = new Dictionary<ValueCheckType, string>();
            m_patterns.Add(ValueCheckType.None, "");
            // IP fields accept '_' in place of any digit, so a partly typed address such as
            // "1__.___.___.___" still verifies. This is what allows placeholders to stay in Text
            // between keystrokes.
            m_patterns.Add(ValueCheckType.IP, @"^([0-9_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-2_][\d_]|[5_][0-5_]))(\.([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))){3}$");
            // Six groups of zero to two hex digits or '_', separated by '.'. The MAC separator is
            // the same '.' that IP uses.
            m_patterns.Add(ValueCheckType.MAC, @"^([0-9a-fA-F_]{0,2})(\.([0-9a-fA-F_]{0,2})){5}$");
            // The doubled braces come out of string.Format as literal braces. Verify fills in
            // NumberLength - 1, so with NumberLength 4 the pattern becomes ^(0?|[1-9]\d{0,3})$.
            // That accepts "", "0", and up to four digits with no leading zero.
            m_patterns.Add(ValueCheckType.Numeric, @"^(0?|[1-9]\d{{0,{0}}})$");
            m_patterns.Add(ValueCheckType.MachineCode, @"^[0-9a-fA-F_]{0,32}$");
            // Formatted with Precision. With Precision 2 it accepts "", "-", "0", "-0", "12",
            // "-12.5" and ".5", and rejects "012" and "3.141". Partial states met while typing a
            // number, such as "-", therefore pass.
            m_patterns.Add(ValueCheckType.Double, @"^(([-0]?|-?[1-9]\d*?|-0)(\.\d{{0,{0}}})?)$");

            // An hour of 0–23, then minutes and seconds of 0–59, with '_' allowed in any digit
            // position and one-character fields accepted.
            m_patterns.Add(ValueCheckType.Time, @"^([\d_]|[01_][\d_]|[2_][0-3_])(:([\d_]|[0-5_][\d_])){2}$");

            Loaded += new RoutedEventHandler(ValueEditor_Loaded);
        }

        private void ValueEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler only removes itself on the first Loaded event and does nothing else.
            Loaded -= ValueEditor_Loaded;
        }

        /// <summary>
        /// 校验输入值
        /// </summary>
        /// <param name="text">输入文本</param>
        /// <returns>校验结果</returns>
        public virtual bool Verify(string text)
        {
            // Null text gives false. Only the seven CheckType values added in the constructor have
            // patterns; looking up any other value, such as Decimal, in m_patterns throws
            // KeyNotFoundException.
            bool result = false;

            if (text != null)
            {
                string pattern = m_patterns[CheckType];
                switch (CheckType)
                {
                    case ValueCheckType.IP:
                        if (IsSubNetMask)
                        {
                            result = Regex.IsMatch(text, m_subNetMask);
                        }
                        else
                        {
                            result = Regex.IsMatch(text, pattern);
                        }
                        break;
                    case ValueCheckType.MAC:
                        result = Regex.IsMatch(text, pattern);
                        break;
                    case ValueCheckType.None:
                        result = true;
                        break;
                    case ValueCheckType.Numeric:
                        // Verify checks only the shape of the text. MinValue and MaxValue are not
                        // read here; range checks happen only in GetMaskValue, and the Numeric
                        // tooltip merely displays the bounds.
                        result = Regex.IsMatch(text, string.Format(pattern, NumberLength - 1));
                        break;
                    case ValueCheckType.Double:
                        result = Regex.IsMatch(text, string.Format(pattern, Precision));
                        break;
                    case ValueCheckType.MachineCode:
                        result = Regex.IsMatch(text, pattern);
                        break;
                    case ValueCheckType.Time:
                        result = Regex.IsMatch(text, pattern);
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs before the TextBox applies the key, so m_oldText is the text to roll back to if the
        /// resulting edit fails Verify. The base method is not called.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            m_oldText = Text;
            m_inputKey = e.Key;
        }

        /// <summary>
        /// The empty override stops base.OnKeyDown from running for this control.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handles each user edit in four steps. A whole-text paste into MAC, IP or Time is
        /// reshaped into the mask. A single typed character removes a nearby placeholder so that
        /// field widths stay fixed. The result is checked by Verify and, if it fails, rolled back
        /// to m_oldText with a tooltip or a caret jump. If it passes, removed characters are
        /// replaced by placeholders and the caret is moved. Text writes inside run with
        /// m_doTextChangeEvent false so they do not re-enter. Decimal mode skips all of this,
        /// including the Value sync.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (m_doTextChangeEvent)
            {
                if (this.CheckType == ValueCheckType.Decimal)
                {
                    return;
                }

                try
                {
                    m_doTextChangeEvent = false;
                    TextChange[] changes = new TextChange[e.Changes.Count];
                    e.Changes.CopyTo(changes, 0);
                    // Only the first entry of e.Changes is used. addedLength is the net number of
                    // characters removed (RemovedLength - AddedLength), which is how many
                    // placeholders must be put back. For a pure deletion, offset moves past the
                    // removed range: Backspace over the character at 3 gives Offset 3,
                    // RemovedLength 1 and AddedLength 0, so offset is 4 and addedLength is 1.
                    int offset = changes[0].Offset;
                    int addedLength = changes[0].RemovedLength - changes[0].AddedLength;
                    offset += changes[0].AddedLength == 0 ? changes[0].RemovedLength : 0;
                    if (changes[0].AddedLength > 0 || changes[0].RemovedLength > 0)
                    {
                        StringBuilder sb = new StringBuilder(Text);
                        // When the whole text is eight newly added characters, '.' is inserted at
                        // 2, 5 and 8, so "aabbccdd" becomes "aa.bb.cc.dd". addedLength is set to
                        // zero so that no placeholders are added later.
                        if (CheckType == ValueCheckType.MAC && sb.Length == 8 && changes[0].AddedLength == 8)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                sb.Insert((3 * i) + 2, m_MACSeparator);
                            }

                            Text = sb.ToString();
                            addedLength = 0;
                        }
                        else if (CheckType == ValueCheckType.IP && sb.Length == changes[0].AddedLength)
                        {
                            string[] ipSections = null;
                            string text = "";
                            ipSections = Text.Split(m_IPSeparator);
                            if (ipSections.Length == 4)
                            {
                                foreach (var section in ipSections)
                                {
                                    text += section.PadLeft(3, m_placeHolder) + m_IPSeparator;
                                }
                                text = text.TrimEnd(m_IPSeparator);
                                Text = text;
                                addedLength = 0;
                            }
                        }
                        else if (CheckType == ValueCheckType.Time && sb.Length == changes[0].AddedLength)
                        {
                            string[] ipSections = null;
                            string text = "";
                            ipSections = Text.Split(m_TimeSeparator);
                            if (ipSections.Length == 3)
                            {
                                foreach (var section in ipSections)
                                {
                                    text += section.PadLeft(2, m_placeHolder) + m_TimeSeparator;
                                }
                                text = text.TrimEnd(m_TimeSeparator);
                                Text = text;
                                addedLength = 0;
                            }
                        }
                        else if (changes[0].AddedLength == 1 && changes[0].RemovedLength == 0)
                        {
                            switch (CheckType)
                            {
                                case ValueCheckType.IP:
                                    // If a placeholder follows the new character, that placeholder
                                    // is removed: typing '1' at 0 of "___.___.___.___" gives
                                    // "1___.…" and then "1__.___.___.___", with the caret at 1.
                                    // Otherwise the nearest placeholder to the left within the
                                    // same field is removed, shifting the digits left. Typing '2'
                                    // at 3 of "__1.___…" gives "__12.…" and then "_12.…".
                                    if (offset < Text.Length - 1 && Text[offset + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(offset + 1, 1);
                                        Select(offset + 1, 0);
                                    }
                                    else if (offset > 0)
                                    {
                                        for (int i = offset - 1; i >= 0; i--)
                                        {
                                            if(Text[i] == m_IPSeparator)
                                            {
                                                break;
                                            }
                                            else if (Text[i] == m_placeHolder)
                                            {
                                                Text = Text.Remove(i, 1);
                                                offset--;
                                                break;
                                            }
                                        }
                                        // The caret goes back to the original change offset, which
                                        // after the left shift sits just behind the newly typed
                                        // digit.
                                        Select(changes[0].Offset, 0);
                                    }
                                    break;
                                case ValueCheckType.Time:
                                    // Time fields follow the IP logic with ':' as the separator
                                    // and a width of 2.
                                    if (offset < Text.Length - 1 && Text[offset + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(offset + 1, 1);
                                        Select(offset + 1, 0);
                                    }
                                    else if (offset > 0)
                                    {
                                        for (int i = offset - 1; i >= 0; i--)
                                        {
                                            if (Text[i] == m_TimeSeparator)
                                            {
                                                break;
                                            }
                                            else if (Text[i] == m_placeHolder)
                                            {
                                                Text = Text.Remove(i, 1);
                                                offset--;
                                                break;
                                            }
                                        }
                                        Select(changes[0].Offset, 0);
                                    }
                                    break;
                                case ValueCheckType.MAC:
                                    // MAC looks only at the characters directly after and directly
                                    // before the new one. If neither is a placeholder, the text
                                    // simply grows and Verify decides.
                                    if (offset < Text.Length - 1 && Text[offset + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(offset + 1, 1);
                                        Select(offset + 1, 0);
                                    }
                                    else if (offset > 0 && Text[offset - 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(offset - 1, 1);
                                        Select(offset, 0);
                                        offset--;
                                    }
                                    break;
                                case ValueCheckType.None:
                                    break;
                                case ValueCheckType.Numeric:
                                    break;
                                case ValueCheckType.Double:
                                    break;
                                case ValueCheckType.Decimal:
                                    break;
                                case ValueCheckType.MachineCode:
                                    // MachineCode uses the same neighbour rule as MAC, which keeps
                                    // the text at 32 characters as long as a placeholder is next
                                    // to the caret.
                                    if (offset < Text.Length - 1 && Text[offset + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(offset + 1, 1);
                                        Select(offset + 1, 0);
                                    }
                                    else if (offset > 0 && Text[offset - 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(offset - 1, 1);
                                        Select(offset, 0);
                                        offset--;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        

                        // On failure Text is restored to m_oldText, so offset and changes[0] still
                        // describe positions in the text before the key. The caret is finally
                        // placed at offset unless a branch returns early.
                        if (!Verify(Text))
                        {
                            Text = m_oldText;
                            // 增加字符时，不满足格式要求
                            if (changes[0].AddedLength > 0)
                            {
                                switch (CheckType)
                                {
                                    case ValueCheckType.IP:
                                        // Typing a decimal-point key in IP mode jumps to the next
                                        // field. In "192.___.___.___" with the period typed at 3,
                                        // LocateCursor finds the separator at 3 and selects
                                        // positions 4 to 6, the second field. If nothing was
                                        // selected and the caret is at 0, it moves to 3, the end
                                        // of the first field.
                                        if (m_inputKey == Key.Decimal || m_inputKey == Key.OemPeriod)
                                        {
                                            LocateCursor((arg1, arg2) => true, offset, m_IPSeparator, true);
                                            if (this.SelectionStart == 0)
                                            {
                                                Select(3, 0);
                                            }
                                            return;
                                        }
                                        else
                                        {
                                            string toolTipText = "";
                                            if (!IsSubNetMask)
                                            {
                                                // For other keys a tooltip shows the allowed range.
                                                // The key chosen depends on whether the edit was at
                                                // or before the first '.' (the first field) or after
                                                // it; subnet-mask mode always uses ValidIPRange2.
                                                // offset++ puts the caret one past the rejected
                                                // position.
                                                int index = Text.IndexOf(m_IPSeparator);
                                                if (changes[0].Offset <= index)
                                                {
                                                    toolTipText = MultiLanguageHelper.GetMultiLanguage("ValueEditor.ValidIPRange", this);
                                                }
                                                else
                                                {
                                                    toolTipText = MultiLanguageHelper.GetMultiLanguage("ValueEditor.ValidIPRange2", this);
                                                }
                                            }
                                            else
                                            {
                                                toolTipText = MultiLanguageHelper.GetMultiLanguage("ValueEditor.ValidIPRange2", this);
                                            }
                                            ShowToolTip(toolTipText);
                                            offset++;
                                        }
                                        break;
                                    case ValueCheckType.Time:
                                        // Key.Oem1 in Time mode works like the separator key: it
                                        // selects the next field, or puts the caret at 2 when
                                        // nothing was selected and the caret is at 0. Other keys
                                        // show the hour tooltip for edits at or before the first
                                        // ':' and the minute tooltip for later ones.
                                        if (m_inputKey == Key.Oem1)
                                        {
                                            LocateCursor((arg1, arg2) => true, offset, m_TimeSeparator, true);
                                            if (this.SelectionStart == 0)
                                            {
                                                Select(2, 0);
                                            }
                                            return;
                                        }
                                        else
                                        {
                                            string toolTipText = "";
                                            int index = Text.IndexOf(m_TimeSeparator);
                                            if (changes[0].Offset <= index)
                                            {
                                                toolTipText = MultiLanguageHelper.GetMultiLanguage("ValueEditor.ValidTimeRange", this);
                                            }
                                            else
                                            {
                                                toolTipText = MultiLanguageHelper.GetMultiLanguage("ValueEditor.ValidMinuteRange", this);
                                            }
                                            ShowToolTip(toolTipText);
                                            offset++;
                                        }
                                        break;
                                    case ValueCheckType.MAC:
                                        // The minus keys in MAC mode select the next two-character
                                        // group through SelectContentBetween and return. Any other
                                        // rejected character shows the MAC format tooltip.
                                        if (m_inputKey == Key.Subtract || m_inputKey == Key.OemMinus)
                                        {
                                            SelectContentBetween((arg1, arg2) => true, offset, m_MACSeparator, true); 
                                            return;
                                        }
                                        else
                                        {
                                            ShowToolTip(MultiLanguageHelper.GetMultiLanguage("ValueEditor.ValidMACFormat", this));

                                        }
                                        break;
                                    case ValueCheckType.None:
                                        break;
                                    case ValueCheckType.Numeric:
                                        // The tooltip appears only for digit keys on the main row
                                        // or the number pad. It joins the minimum and maximum
                                        // texts, each followed by its number, and nothing is shown
                                        // when both bounds are -1. With MinValue 1 and MaxValue
                                        // 100 it reads the MinValueIs text, "1", the MaxValueIs
                                        // text, then "100".
                                        if ((m_inputKey >= Key.D0 && m_inputKey <= Key.D9)
                                            || (m_inputKey >= Key.NumPad0 && m_inputKey <= Key.NumPad9))
                                        {
                                            string toolTipText = "";
                                            if (MinValue != -1)
                                            {
                                                toolTipText = MultiLanguageHelper.GetMultiLanguage("ValueEditor.MinValueIs", this) + MinValue.ToString();                                                 
                                            }

                                            if (MaxValue != -1)
                                            {
                                                toolTipText += MultiLanguageHelper.GetMultiLanguage("ValueEditor.MaxValueIs", this) + MaxValue.ToString();
                                            }

                                            if (toolTipText != "")
                                            {
                                                ShowToolTip(toolTipText);
                                            }
                                        }

                                        break;
                                    case ValueCheckType.Double:
                                        break;
                                    case ValueCheckType.MachineCode:
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                switch (CheckType)
                                {
                                    case ValueCheckType.IP:
                                        // A rejected Backspace over a single separator just moves
                                        // the caret to the left of it. In "_10.__0.__0.__1",
                                        // Backspace at 4 gives offset 4; the text is restored and
                                        // offset 3 puts the caret in front of the '.'.
                                        if (m_inputKey == Key.Back)
                                        {
                                            if (changes[0].RemovedLength == 1 && m_oldText.Substring(changes[0].Offset, 1) == m_IPSeparator.ToString())
                                            {
                                                offset--;
                                            }
                                        }
                                        break;
                                    case ValueCheckType.Time:
                                        if (m_inputKey == Key.Back)
                                        {
                                            if (changes[0].RemovedLength == 1 && m_oldText.Substring(changes[0].Offset, 1) == m_TimeSeparator.ToString())
                                            {
                                                offset--;
                                            }
                                        }
                                        break;
                                    case ValueCheckType.MAC:
                                        if (m_inputKey == Key.Back)
                                        {
                                            if (changes[0].RemovedLength == 1 && m_oldText.Substring(changes[0].Offset, 1) == m_MACSeparator.ToString())
                                            {
                                                offset--;
                                            }
                                        }

                                        break;
                                    case ValueCheckType.None:
                                        break;
                                    case ValueCheckType.Numeric:
                                        break;
                                    case ValueCheckType.Double:
                                        break;
                                    case ValueCheckType.MachineCode:
                                        break;
                                    default:
                                        break;
                                }
                            }
                            Select(offset, 0);
                        }
                        else
                        {
                            // After a valid single-character insert, a field that has just become
                            // full moves the selection to the next field. For IP, next - prev == 4
                            // means the field spans exactly three characters. With
                            // ignorePlaceHolder false, the jump happens only when that field holds
                            // no '_'.
                            if (changes[0].AddedLength == 1)
                            {
                                switch (CheckType)
                                {
                                    case ValueCheckType.IP:
                                        LocateCursor((arg1, arg2) => (arg1 - arg2) == 4, offset, m_IPSeparator, false);
                                        break;
                                    case ValueCheckType.Time:
                                        // Time fields are two characters wide, so the separators
                                        // are 3 apart. Typing '2' at 1 of "1_:__:__" gives
                                        // "12:__:__", and LocateCursor selects the minutes at
                                        // positions 3 and 4.
                                        LocateCursor((arg1, arg2) => (arg1 - arg2) == 3, offset, m_TimeSeparator, false);
                                        break;
                                    case ValueCheckType.MAC:
                                        // MAC groups are also two characters wide, and
                                        // SelectContentBetween selects the next group.
                                        SelectContentBetween((arg1, arg2) => (arg1 - arg2) == 3, offset, m_MACSeparator, false);
                                        break;
                                    case ValueCheckType.None:
                                        break;
                                    case ValueCheckType.Numeric:
                                        break;
                                    case ValueCheckType.Double:
                                        break;
                                    case ValueCheckType.MachineCode:
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // addedLength > 0 means characters were net removed, so that many
                            // placeholders go back in. For IP and Time they go at the start of the
                            // field, right after the separator found by FindPreviousIndex, which
                            // keeps the remaining digits right-aligned. Backspace at 3 of
                            // "_12.___.___.___" leaves "_1.___…"; index is -1, so "_" is inserted
                            // at 0, giving "__1.___.___.___" with the caret at 3.
                            if (addedLength > 0)
                            {
                                int index;
                                switch (CheckType)
                                {
                                    case ValueCheckType.IP:
                                        if (m_inputKey == Key.Back || m_inputKey == Key.Delete)
                                        {
                                            index = FindPreviousIndex(Text, changes[0].Offset - 1, m_IPSeparator);
                                            Text = Text.Insert(index + 1, "".PadLeft(addedLength, m_placeHolder));
                                            Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                        }
                                        else
                                        {
                                            index = FindPreviousIndex(Text, changes[0].Offset - 1, m_IPSeparator);
                                            Text = Text.Insert(index + 1, "".PadLeft(addedLength, m_placeHolder));
                                            Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                        }

                                        // After Backspace, if the old field starting at index + 1
                                        // was already all placeholders, the caret moves to index,
                                        // in front of the separator, so repeated Backspace steps
                                        // back into the previous field. The index -1 check leaves
                                        // the first field alone. Delete keeps the caret at offset.
                                        if (m_inputKey == Key.Back)
                                        {
                                            if (index != -1)
                                            {
                                                if (m_oldText.Substring(index + 1, 3) == "".PadLeft(3, m_placeHolder))
                                                {
                                                    Select(index, 0);
                                                }
                                            }
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            Select(offset, 0);
                                        }
                                        break;
                                    case ValueCheckType.Time:
                                        if (m_inputKey == Key.Back || m_inputKey == Key.Delete)
                                        {
                                            index = FindPreviousIndex(Text, changes[0].Offset - 1, m_TimeSeparator);
                                            Text = Text.Insert(index + 1, "".PadLeft(addedLength, m_placeHolder));
                                            Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                        }
                                        else
                                        {
                                            index = FindPreviousIndex(Text, changes[0].Offset - 1, m_TimeSeparator);
                                            Text = Text.Insert(index + 1, "".PadLeft(addedLength, m_placeHolder));
                                            Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                        }

                                        if (m_inputKey == Key.Back)
                                        {
                                            if (index != -1)
                                            {
                                                if (m_oldText.Substring(index + 1, 2) == "".PadLeft(2, m_placeHolder))
                                                {
                                                    Select(index, 0);
                                                }
                                            }
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            Select(offset, 0);
                                        }
                                        break;
                                    case ValueCheckType.MAC:
                                        // MAC puts the placeholders after the change position for
                                        // typed replacements, and at the change position for Back
                                        // and Delete. Backspace then moves the caret left by the
                                        // number of characters removed.
                                        if (m_inputKey != Key.Back && m_inputKey != Key.Delete)
                                        {
                                            Text = Text.Insert(changes[0].Offset + 1, "".PadRight(addedLength, m_placeHolder));
                                            Select(changes[0].Offset + 1, 0);
                                        }
                                        else
                                        {
                                            Text = Text.Insert(changes[0].Offset, "".PadRight(addedLength, m_placeHolder));
                                            Select(changes[0].Offset, 0);
                                        }
                                        if (m_inputKey == Key.Back)
                                        {
                                            Select(offset - addedLength, 0);
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            Select(offset, 0);
                                        }
                                        break;
                                    case ValueCheckType.None:
                                        break;
                                    case ValueCheckType.Numeric:
                                        break;
                                    case ValueCheckType.Double:
                                        break;
                                    case ValueCheckType.MachineCode:
                                        // MachineCode puts the placeholders right after the added
                                        // text, so a selection replaced by fewer characters keeps
                                        // the 32-character width. Typing one character over a
                                        // three-character selection puts two '_' after it.
                                        if (m_inputKey != Key.Back && m_inputKey != Key.Delete)
                                        {
                                            Text = Text.Insert(changes[0].Offset + changes[0].AddedLength, "".PadRight(addedLength, m_placeHolder));
                                            Select(changes[0].Offset + changes[0].AddedLength, 0);
                                        }
                                        else
                                        {
                                            Text = Text.Insert(changes[0].Offset, "".PadRight(addedLength, m_placeHolder));
                                            Select(changes[0].Offset, 0);
                                        }
                                        if (m_inputKey == Key.Back)
                                        {
                                            Select(offset - addedLength, 0);
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            Select(offset, 0);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // This block runs only when handling was on at entry. Value is Text without
                    // placeholders, except in MachineCode mode, where each placeholder becomes a
                    // space and the positions are kept.
                    m_doTextChangeEvent = true;
                    string value = "";

                    if (CheckType != ValueCheckType.MachineCode)
                    {
                        value = Text.Replace(m_placeHolder.ToString(), "");
                    }
                    else
                    {
                        value = Text.Replace(m_placeHolder.ToString(), " ");
                    }

                    if (Value != value)
                    {
                        m_doValueChangedMonitor = false;
                        m_tempValue = value;

                        // While the editor has focus the result is only held in m_tempValue;
                        // bindings see it after UpdateValue runs on focus loss or Return. Edits
                        // made while unfocused are written straight into Value with the Value
                        // callback muted.
                        if (!this.IsFocused)
                        {
                            Value = m_tempValue;
                        }
                        m_doValueChangedMonitor = true;
                    }
                }
            }
        }

        private void ShowToolTip(string toolTipText)
        {
            // Deferred with BeginInvoke, so the tooltip is built after the current text-change
            // handling finishes. It opens below the editor, with a vertical offset equal to the
            // editor's height.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ToolTip toolTip = new ToolTip();
                    toolTip.Content = toolTipText;
                    toolTip.PlacementTarget = this;
                    toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                    this.ToolTip = toolTip;
                    toolTip.HorizontalOffset = 0;
                    toolTip.VerticalOffset = this.ActualHeight;
                    toolTip.IsOpen = true;
                    toolTip.FontSize = 18;
                    // Once the tooltip is hidden or closing, it is detached from the control so it
                    // does not appear again on hover.
                    toolTip.IsVisibleChanged += (sender, e) =>
                        {
                            if (!toolTip.IsVisible)
                            {
                                this.ToolTip = null;
                            }
                        };
                    this.ToolTipClosing += (sender, e) => this.ToolTip = null;

                    // A two-second DispatcherTimer closes the tooltip and then stops itself.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 2);
                    timer.Tick += (sender, e) =>
                        {
                            timer.Stop();
                            toolTip.IsOpen = false;
                        };
                    timer.IsEnabled = true;
                }));
        }

        /// <summary>
        /// Looks for the separator at or after startIndex and the one at or before it. If the
        /// current field is complete and condition(next, prev) holds, it selects the whole
        /// following field. The field counts as complete when no '_' lies between the two
        /// separators, or when ignorePlaceHolder is set. Nothing happens when no separator lies at
        /// or after startIndex.
        /// </summary>
        private void SelectContentBetween(Func<int, int, bool> condition, int startIndex, char chr, bool ignorePlaceHolder = false)
        {
            int prevIndex = -1;
            int nextIndex = -1;
            int offset = 0;
            int length = 0;
            int placeHolderIndex = 0;

            nextIndex = FindNextIndex(Text, startIndex, chr);
            prevIndex = FindPreviousIndex(Text, startIndex, chr);

            if (nextIndex != -1)
            {
                // prevIndex may be -1 for the first field, and then the search starts at 0. In
                // "ab.__.__.__.__.__" with startIndex 1, next is 2 and prev is -1. The first '_'
                // is at 3, beyond 2, so the field counts as complete.
                placeHolderIndex = Text.IndexOf(m_placeHolder, prevIndex + 1);

                if (ignorePlaceHolder
                    || placeHolderIndex == -1
                    || placeHolderIndex > nextIndex)
                {
                    // The condition receives (nextIndex, prevIndex) in that order, so callers
                    // compare the field's span. In the example above, 2 - (-1) = 3, and Select(3,
                    // 2) highlights the second group.
                    if (condition != null && condition(nextIndex, prevIndex) == true)
                    {
                        offset = nextIndex + 1;
                        prevIndex = nextIndex;
                        nextIndex = FindNextIndex(Text, nextIndex + 1, chr);
                        if (nextIndex != -1)
                        {
                            if (prevIndex != -1)
                            {
                                length = nextIndex - prevIndex - 1;
                            }
                        }
                        else
                        {
                            // The last field has no separator after it, so its length runs from
                            // after the last separator to the end: in "aa.bb.cc.dd.ee.ff" that is
                            // 17 - 1 - 14 = 2.
                            length = Text.Length - 1 - Text.LastIndexOf(chr);
                        }

                        Select(offset, length);
                    }
                }
            }
        }

        /// <summary>
        /// This works like SelectContentBetween but selects the characters between the found
        /// separator and the next one, or the end of the text. That covers one full field.
        /// </summary>
        private void LocateCursor(Func<int, int, bool> condition, int startIndex, char chr, bool ignorePlaceHolder = false)
        {
            int prevIndex = -1;
            int nextIndex = -1;
            int offset = 0;
            int placeHolderIndex = 0;

            nextIndex = FindNextIndex(Text, startIndex, chr);
            prevIndex = FindPreviousIndex(Text, startIndex, chr);

            if (nextIndex != -1)
            {
                // Uses the same completeness test as SelectContentBetween: with ignorePlaceHolder
                // false, any '_' between the two separators stops the jump.
                placeHolderIndex = Text.IndexOf(m_placeHolder, prevIndex + 1);

                if (ignorePlaceHolder
                    || placeHolderIndex == -1
                    || placeHolderIndex > nextIndex)
                {
                    if (condition != null && condition(nextIndex, prevIndex) == true)
                    {
                        offset = nextIndex + 1;
                        prevIndex = nextIndex;
                        nextIndex = FindNextIndex(Text, nextIndex + 1, chr);
                        if (nextIndex != -1)
                        {
                            offset = nextIndex;
                        }
                        else
                        {
                            // In the last field the end is Text.Length, so for "12.34.56.___"
                            // after the third separator the selection covers the final three
                            // positions.
                            offset = Text.Length;
                        }

                        // Selects from just after the separator to offset. Separators at 2 and 5
                        // give Select(3, 2).
                        Select(prevIndex + 1, offset - prevIndex - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first chr at or after startIndex. It returns -1 when there is
        /// none, or when startIndex is outside 0 to Length - 1.
        /// </summary>
        private int FindNextIndex(string text, int startIndex, char chr)
        {
            int result = -1;
            int length = text.Length;

            if (startIndex >= 0 && startIndex < length)
            {
                for (int i = startIndex; i < length; i++)
                {
                    if (text[i] == chr)
                    {
                        result = i;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors FindNextIndex, scanning backwards from startIndex inclusive. A start of -1, from
        /// an edit at position 0, returns -1, and callers then insert at index + 1 = 0.
        /// </summary>
        private int FindPreviousIndex(string text, int startIndex, char chr)
        {
            int result = -1;
            int length = text.Length;

            if (startIndex >= 0 && startIndex < length)
            {
                for (int i = startIndex; i >= 0; i--)
                {
                    if (text[i] == chr)
                    {
                        result = i;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Commits the pending edit. It runs only when m_tempValue is set and differs from Value.
        /// Value is written with the callback muted, so Text is not reformatted.
        /// </summary>
        private void UpdateValue()
        {
            if (Value != m_tempValue && m_tempValue != null)
            {
                m_doValueChangedMonitor = false;
                if (CheckType == ValueCheckType.Double)
                {
                    double val;
                    // In Double mode, a pending value that double.TryParse rejects, such as "-" or
                    // "", is replaced by "0" in both Text and Value, with the caret placed at the
                    // end.
                    if (!double.TryParse(m_tempValue, out val))
                    {
                        m_doTextChangeEvent = false;
                        m_tempValue = "0";
                        Text = m_tempValue;
                        this.SelectionStart = Text.Length;
                        this.SelectionLength = 0;
                        m_doTextChangeEvent = true;
                    }
                }

                Value = m_tempValue;

                m_isManualValueInited = true;
                m_doValueChangedMonitor = true;
            }
        }

        /// <summary>
        /// Losing focus and releasing Return are the two points where edits made while focused
        /// reach Value.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateValue();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Return)
            {
                UpdateValue();
            }
        }

        /// <summary>
        /// The selection is deferred through the dispatcher so that it is set after the focus
        /// change has been handled. IP puts the caret at 3 and Time at 2, the end of the first
        /// field. MAC selects the first two characters and MachineCode selects everything. Empty
        /// text is left alone.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(Text))
                    {
                        return;
                    }
                    switch (CheckType)
                    {
                        case ValueCheckType.IP:
                            Select(3, 0);
                            break;
                        case ValueCheckType.MAC:
                            Select(0, 2);
                            break;
                        case ValueCheckType.MachineCode:
                            SelectAll();
                            break;
                        case ValueCheckType.Time:
                            Select(2, 0);
                            break;
                        default:
                            break;
                    }
                }));
            }
        }

        /// <summary>
        /// Reads Text, not Value. In MAC mode it expects exactly four '.'-separated hex parts of
        /// one byte each, packed with the first part in the top byte: "ff.ff.ff.00" gives
        /// 0xFFFFFF00, which as an int is -256. A part that is not valid hex, including one that
        /// contains '_', makes the parse throw, and the method returns false with value -1.
        /// </summary>
        public bool GetMaskValue(out int value)
        {
            bool result = false;
            string[] items;
            int masks = 0;
            byte mask = 0;

            value = -1;
            switch (CheckType)
            {
                case ValueCheckType.IP:
                    break;
                 
                case ValueCheckType.MAC:
                    items = Text.Split(m_MACSeparator);
                    if (items.Length == 4)
                    {
                         try
                         {
                             int fromBase = 16;

                             mask = Convert.ToByte(items[0], fromBase);
                             masks |= mask << 24;

                             mask = Convert.ToByte(items[1], fromBase);
                             masks |= mask << 16;

                             mask = Convert.ToByte(items[2], fromBase);
                             masks |= mask << 8;

                             mask = Convert.ToByte(items[3], fromBase);
                             masks |= mask;

                             value = masks;
                             result = true;
                         }
                         catch (Exception)
                         {
                         }
                    }
                    break;
                case ValueCheckType.None:
                    break;
                case ValueCheckType.Numeric:
                    // In Numeric mode it parses Value and always reports the parsed number. It
                    // returns true only within the bounds, where -1 turns a bound off: with
                    // MinValue 1 and MaxValue 100, "150" gives value 150 and false. IP, None and
                    // other types return false with value -1.
                    if (int.TryParse(Value, out masks))
                    {
                        value = masks;
                        if ((MinValue == -1 || MinValue <= masks)
                            && (MaxValue == -1 || MaxValue >= masks))
                        {
                            result = true;
                        }
                    }
                    break;
                default:
                    break;

            }

            return result;
        }

        /// <summary>
        /// In MAC mode the int is written as eight lowercase hex digits in two-digit groups joined
        /// by '.': 255 becomes "00.00.00.ff" and -256 becomes "ff.ff.ff.00", the reverse of
        /// GetMaskValue. The result is assigned to Value, so the Value callback then formats Text
        /// for the current CheckType.
        /// </summary>
        public void SetMaskValue(int value)
        {
            switch (CheckType)
            {
                case ValueCheckType.IP:
                    break;
                case ValueCheckType.MAC:
                    int toBase = 16;
                    string valueString = Convert.ToString(value, toBase).PadLeft(8, '0');
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < valueString.Length; i += 2)
                    {
                        sb.Append(string.Format("{0}{1}", valueString.Substring(i, 2), m_MACSeparator));
                    }
                    Value = sb.ToString().TrimEnd(m_MACSeparator);
                    break;
                case ValueCheckType.None:
                    break;
                // Numeric mode writes the decimal string; the Value callback copies it to Text
                // only if it passes Verify. Other types are ignored.
                case ValueCheckType.Numeric:
                    Value = value.ToString();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Converts a 32-character Value into 16 bytes, one per pair of hex digits: "0A1B…" gives
        /// 0x0A, 0x1B and so on. The array is always allocated. At the first pair that fails to
        /// parse, the method stops and returns false, leaving the later bytes zero. A null Value or
        /// any other length returns false with all bytes zero.
        /// </summary>
        public bool GetMachineCode(out byte[] machineCode)
        {
            int count;
 
            bool result = false;

            count = 16;
            machineCode = new byte[count];
 
            if (Value != null && Value.Length == count * 2)
            {
                result = true;
                for (int i = 0; i < Value.Length; i += 2)
                {
                    try
                    {
                        machineCode[i / 2] = Convert.ToByte(Value.Substring(i, 2), 16);
                    }
                    catch
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
