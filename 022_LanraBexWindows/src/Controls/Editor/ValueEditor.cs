/*
 * A WPF TextBox that keeps its text in one of several layouts chosen by CheckType: IP address, MAC
 * address, time, 32-character code, integer, decimal, double or free text, with '_' marking
 * unfilled positions. Each edit reaches OnTextChanged after the TextBox has applied it. That
 * handler restores the layout's group widths, checks the text with Verify against a regex picked
 * by CheckType, and restores the text captured in OnPreviewKeyDown if the check fails. It also
 * moves the caret between groups. The bindable Value holds the text with placeholders stripped,
 * and the Value-changed callback pads an incoming value back into the layout. Two flags,
 * m_doTextChangeEvent and m_doValueChangedMonitor, keep Text and Value updates from feeding back
 * into each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace LanraBex.Windows.Controls.Editor
{
    /// <summary>
    /// Masked input box whose behaviour is selected entirely by the CheckType dependency property;
    /// the other properties refine the Numeric, Double and IP modes.
    /// </summary>
    public class ValueEditor : TextBox
    {
        /// <summary>
        /// Builds the placeholder templates and the regex table. Field initializers have already
        /// run here, so the separator and placeholder characters are set when the templates are
        /// formatted.
        /// </summary>
        public ValueEditor()
        {
            // With '.' as separator this gives "___.___.___.___": four 3-wide groups, 15
            // characters.
            m_defaultIPText = string.Format("___{0}___{0}___{0}___", m_IPSeparator);
            // Six 2-wide groups joined by '.', 17 characters in total.
            m_defaultMACText = string.Format("__{0}__{0}__{0}__{0}__{0}__", m_MACSeparator);
            // Three 2-wide groups joined by ':', giving "__:__:__".
            m_defaultTimeText = string.Format("__{0}__{0}__", m_TimeSeparator);
            // PadLeft on a one-character string yields 32 placeholders, one per hex digit of a
            // 16-byte code.
            m_defaultMachineCodeText = m_placeHolder.ToString().PadLeft(32, m_placeHolder);
            this.Pattern = string.Empty;
            this.m_patterns = new Dictionary<ValueCheckType, string>();
            this.m_patterns.Add(ValueCheckType.None, string.Empty);
            // Each dotted group accepts digits or placeholders, so partly typed text such as
            // "1__.___.___.___" still matches. The first group has its own alternatives, separate
            // from the rule shared by groups two to four.
            this.m_patterns.Add(ValueCheckType.IP, @"^([0-9_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-2_][\d_]|[5_][0-5_]))(\.([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))){3}$");
            // Six groups of zero to two hex digits or placeholders, joined by '.'.
            this.m_patterns.Add(ValueCheckType.MAC, @"^([0-9a-fA-F_]{0,2})(\.([0-9a-fA-F_]{0,2})){5}$");
            // The doubled braces survive string.Format as a literal quantifier. Verify fills {0}
            // with NumberLength-1, so NumberLength 5 becomes "^(0?|[1-9]\d{0,4})$": empty, "0", or
            // up to five digits with no leading zero.
            this.m_patterns.Add(ValueCheckType.Numeric, @"^(0?|[1-9]\d{{0,{0}}})$");
            this.m_patterns.Add(ValueCheckType.MachineCode, @"^[0-9a-fA-F_]{0,32}$");
            // Verify fills {0} with Precision. With Precision 2, "", "-", "-0", "12" and "12.34"
            // match, while "12.345" and "012" do not.
            this.m_patterns.Add(ValueCheckType.Double, @"^(([-0]?|-?[1-9]\d*?|-0)(\.\d{{0,{0}}})?)$");
            // Hours take a first group limited as the pattern shows, and minutes and seconds take
            // two groups whose tens digit is 0-5 or a placeholder. Placeholders are accepted
            // anywhere, so incomplete times pass.
            this.m_patterns.Add(ValueCheckType.Time, @"^([\d_]|[01_][\d_]|[2_][0-3_])(:([\d_]|[0-5_][\d_])){2}$");
            // The handler only removes itself again, so it runs once.
            this.Loaded += new RoutedEventHandler(ValueEditor_Loaded);
        }

        /// <summary>
        /// Unsubscribes itself. A new delegate built from the same instance method compares equal,
        /// so the removal takes effect.
        /// </summary>
        void ValueEditor_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ValueEditor_Loaded);
        }

        #region 属性
        /// <summary>
        /// 最小值
        /// </summary>
        public int MinValue
        {
            get
            {
                // Default -1, which GetMaskValue and the Numeric tip treat as no lower limit.
                return (int)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public int MaxValue
        {
            get
            {
                // Default -1, treated as no upper limit in the same places as MinValue.
                return (int)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// 验证类型
        /// </summary>
        public ValueCheckType CheckType
        {
            get
            {
                // Changing this rewrites Text to the type's placeholder template through the
                // callback on CheckTypeProperty.
                return (ValueCheckType)GetValue(CheckTypeProperty);
            }
            set
            {
                SetValue(CheckTypeProperty, value);
            }
        }

        /// <summary>
        /// 整数长度
        /// </summary>
        public int NumberLength
        {
            get
            {
                // Used only by the Numeric branch of Verify, and only when long.TryParse fails.
                return (int)GetValue(NumberLengthProperty);
            }
            set
            {
                SetValue(NumberLengthProperty, value);
            }
        }

        /// <summary>
        /// 小数精度
        /// </summary>
        public int Precision
        {
            get
            {
                // Number of digits allowed after the point in Double mode.
                return (int)GetValue(PrecisionProperty);
            }
            set
            {
                SetValue(PrecisionProperty, value);
            }
        }

        /// <summary>
        /// 当前设定值
        /// </summary>
        public string Value
        {
            get
            {
                // Text with placeholders stripped (or turned into spaces for MachineCode); it
                // binds two-way by default.
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// 子网掩码
        /// </summary>
        public bool IsSubNetMask
        {
            get
            {
                // When true, Verify checks IP text with m_subNetMask instead of the IP entry in
                // m_patterns.
                return (bool)GetValue(IsSubNetMaskProperty);
            }
            set
            {
                SetValue(IsSubNetMaskProperty, value);
            }
        }

        /// <summary>
        /// 自定义验证模式
        /// </summary>
        public string Pattern
        {
            get;
            set;
        }
        #endregion

        #region Method
        /// <summary>
        /// 验证输入值
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public virtual bool Verify(string text)
        {
            // Null text gives false, and so does any CheckType with no case in the switch below.
            bool result = false;
            if (text != null)
            {
                // The dictionary has entries only for the seven types added in the constructor,
                // and the lookup runs before the switch.
                string regExp = this.m_patterns[this.CheckType];
                switch (this.CheckType)
                {
                    case ValueCheckType.IP:
                        if (this.IsSubNetMask)
                        {
                            // The subnet pattern applies the same octet rule to all four groups,
                            // unlike the IP pattern's separate first-group rule.
                            result = System.Text.RegularExpressions.Regex.IsMatch(text, m_subNetMask);
                        }
                        else
                        {
                            result = System.Text.RegularExpressions.Regex.IsMatch(text, regExp);
                        }
                        break;
                    case ValueCheckType.MAC:
                        result = System.Text.RegularExpressions.Regex.IsMatch(text, regExp);
                        break;
                    // Free-text mode accepts any non-null text.
                    case ValueCheckType.None:
                        result = true;
                        break;
                    case ValueCheckType.Numeric:
                        long temp = 0;
                        // Any text that long.TryParse accepts passes here, whatever NumberLength
                        // is. For example, "-5" is accepted even though the regex has no minus
                        // sign.
                        if (long.TryParse(text, out temp))
                        {
                            result = true;
                        }
                        else
                        {
                            // Reached only for text that is not a long, for example "" which
                            // matches "0?" and passes.
                            result = System.Text.RegularExpressions.Regex.IsMatch(text, string.Format(regExp, NumberLength-1));
                        }
                        break;
                    case ValueCheckType.Double:
                        // See the pattern in the constructor for what Precision 2 admits.
                        result = System.Text.RegularExpressions.Regex.IsMatch(text, string.Format(regExp, Precision));
                        break;
                    case ValueCheckType.MachineCode:
                        result = System.Text.RegularExpressions.Regex.IsMatch(text, regExp);
                        break;
                    case ValueCheckType.Time:
                        result = System.Text.RegularExpressions.Regex.IsMatch(text, regExp);
                        break;
                }
            }

            return result;
        }
        /// <summary>
        /// 获取当前输入的值
        /// </summary>
        /// <returns></returns>
        public bool GetMaskValue(out int value)
        {
            bool result = false;
            value = -1;
            switch (CheckType)
            {
                case ValueCheckType.IP:
                    break;
                case ValueCheckType.MAC:
                    // MAC groups are read from Text, placeholders included, while the Numeric
                    // branch reads Value.
                    string[] strArray = this.Text.Split(m_MACSeparator);
                    // Only text with exactly four groups is converted. Any other count leaves
                    // value at -1 and returns false.
                    if (strArray.Length == 4)
                    {
                        try
                        {
                            int fromBase = 16;
                            int temp = 0;
                            byte tempValue = 0;
                            // Groups pack big-endian: "0a.0b.0c.0d" gives 0x0A0B0C0D. A first
                            // group of 0x80 or higher sets the sign bit, so "ff.00.00.00" yields
                            // -16777216.
                            tempValue = Convert.ToByte(strArray[0], fromBase);
                            temp |= (tempValue << 24);
                            tempValue = Convert.ToByte(strArray[1], fromBase);
                            temp |= (tempValue << 16);
                            tempValue = Convert.ToByte(strArray[2], fromBase);
                            temp |= (tempValue << 8);
                            tempValue = Convert.ToByte(strArray[3], fromBase);
                            temp |= tempValue;
                            // Assigned only after all four parses succeed, so a failure leaves the
                            // out value at -1.
                            value = temp;
                            result = true;
                        }
                        catch (Exception)
                        {

                        }
                    }
                    break;
                case ValueCheckType.Numeric:
                    int intValue = 0;
                    // value receives the parsed number even when it then falls outside the limits
                    // and the method returns false.
                    if (Int32.TryParse(this.Value, out intValue))
                    {
                        value = intValue;
                        // -1 on either bound disables that bound. With MinValue 1 and MaxValue
                        // 100, 0 and 101 fail while 50 passes.
                        if (MinValue == -1 || MinValue <= intValue)
                        {
                            if (MaxValue == -1 || MaxValue >= intValue)
                            {
                                result = true;
                            }
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// 设置当前值
        /// </summary>
        /// <param name="value"></param>
        public void SetMaskValue(int value)
        {
            // Writes an int back as display text for the MAC and Numeric modes; IP and the other
            // types are left unchanged.
            switch (CheckType)
            {
                case ValueCheckType.IP:
                    break;
                case ValueCheckType.MAC:
                    int toBase = 16;
                    // Gives eight lowercase hex digits; a negative int gives its two's-complement
                    // form, so -1 becomes "ffffffff".
                    string tempValue = Convert.ToString(value, toBase).PadLeft(8, '0');
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < tempValue.Length; i+=2)
                    {
                        // Each pair gets a trailing separator, e.g. 0x0A0B0C0D builds
                        // "0a.0b.0c.0d." before the trim below.
                        sb.Append(string.Format("{0}{1}", tempValue.Substring(i, 2), m_MACSeparator));
                    }
                    // Setting Value runs the Value-changed callback, which rebuilds Text from this
                    // string.
                    this.Value = sb.ToString().TrimEnd(m_MACSeparator);
                    break;
                case ValueCheckType.Numeric:
                    // Also passes through the Value-changed callback, which copies it to Text only
                    // if Verify accepts it.
                    this.Value = value.ToString();
                    break;
            }
        }
        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <param name="machineCode"></param>
        /// <returns></returns>
        public bool GetMachineCode(out byte[] machineCode)
        {
            // Expects Value to be exactly 32 hex characters and parses it into 16 bytes, first
            // pair into byte 0.
            int machineCodeLength = 16;
            bool result = false;
            // The array is always allocated. On failure it may hold bytes parsed before the bad
            // pair, so callers must check the result.
            machineCode = new byte[machineCodeLength];
            // OnTextChanged turns placeholders into spaces for this mode, so an unfinished code
            // can still be 32 characters long; its space pairs then fail in the loop.
            if (this.Value != null && this.Value.Length == machineCodeLength * 2)
            {
                result = true;
                for (int i = 0; i < this.Value.Length; i += 2)
                {
                    try
                    {
                        // For example "0A" at i = 0 fills machineCode[0] with 10.
                        machineCode[i / 2] = Convert.ToByte(this.Value.Substring(i, 2), 16);
                    }
                    catch
                    {
                        // The first pair Convert.ToByte rejects ends parsing with false.
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Snapshot taken before the key is applied. OnTextChanged uses it to roll back a
            // rejected edit and to read the character a Backspace removed.
            m_oldText = this.Text;
            // OnTextChanged branches on this key to tell Backspace, Delete and separator keys from
            // ordinary input.
            m_inputKey = e.Key;
        }

        /// <summary>
        /// 按键事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {

        }

        /// <summary>
        /// 文本改变事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // False while this method or a property callback is writing Text itself; the nested
            // change is then ignored.
            if (m_doTextChangeEvent)
            {
                // Decimal mode has its own path: any text decimal.TryParse rejects, including ""
                // and "-", is replaced by the previous text.
                if (CheckType == ValueCheckType.Decimal)
                {
                    var index = this.SelectionStart;
                    decimal temp = 0;
                    if (!decimal.TryParse(Text, out temp))
                    {
                        this.Text = m_oldText;
                        // Steps the caret back one position, roughly to where the rejected
                        // character was typed, without going below 0.
                        SelectionStart = index == 0 ? 0 : index - 1;
                    }
                    // This return is outside the try block, so the finally block below that copies
                    // Text into Value does not run for Decimal edits.
                    return;
                }
                try
                {
                    m_doTextChangeEvent = false;
                    TextChange[] textChanges = new TextChange[e.Changes.Count];
                    e.Changes.CopyTo(textChanges, 0);
                    // Only the first change in the batch is examined.
                    var index = textChanges[0].Offset;
                    // Net characters lost. Typing one digit over a two-character selection gives 2
                    // - 1 = 1, and later code refills that many placeholders to keep the group
                    // width.
                    var offset = textChanges[0].RemovedLength - textChanges[0].AddedLength;
                    // For a pure deletion the reference index is the end of the removed span:
                    // Backspace at offset 6 removing one char gives index 7.
                    index += textChanges[0].AddedLength == 0 ? textChanges[0].RemovedLength : 0;
                    if (textChanges[0].AddedLength > 0 || textChanges[0].RemovedLength > 0)
                    {
                        StringBuilder sb = new StringBuilder(Text);

                        //判断是否输入8位或者是字母如果是8位MAC，转换成 MAC 
                        if (CheckType == ValueCheckType.MAC && sb.Length == 8 && textChanges[0].AddedLength == 8)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                // Inserting at 2, 5 and 8 accounts for each earlier insertion
                                // shifting the text by one, giving "aa.bb.cc.dd".
                                sb.Insert(3 * i + 2, m_MACSeparator);

                            }
                            Text = sb.ToString();
                            // Zero suppresses the placeholder refill further below, since the
                            // pasted text was already restructured.
                            offset = 0;

                        }
                        else if (CheckType == ValueCheckType.IP && sb.Length == (textChanges[0].AddedLength))
                        {
                            string tempText = "";
                            string[] strArray = Text.Split(m_IPSeparator);
                            if (strArray.Length == 4)
                            {
                                for (int i = 0; i < strArray.Length; i++)
                                {
                                    tempText += (strArray[i].PadLeft(3, m_placeHolder) + m_IPSeparator);
                                }
                                tempText = tempText.TrimEnd(m_IPSeparator);
                                Text = tempText;
                                offset = 0;
                            }
                        }
                        else if (CheckType == ValueCheckType.Time && sb.Length == (textChanges[0].AddedLength))
                        {
                            string tempText = "";
                            string[] strArray = Text.Split(m_TimeSeparator);
                            if (strArray.Length == 3)
                            {
                                for (int i = 0; i < strArray.Length; i++)
                                {
                                    tempText += (strArray[i].PadLeft(2, m_placeHolder) + m_TimeSeparator);
                                }
                                tempText = tempText.TrimEnd(m_TimeSeparator);
                                Text = tempText;
                                offset = 0;
                            }
                        }
                        // 输入一个字符时 
                        else if (textChanges[0].AddedLength == 1 && textChanges[0].RemovedLength == 0)
                        {
                            switch (this.CheckType)
                            {
                                case ValueCheckType.IP:
                                    // Overwrite case: typing '1' at 0 in "___.___.___.___" leaves
                                    // "1___.___…", and removing index 1 restores "1__.___…" with
                                    // the caret after the digit.
                                    if (index < Text.Length - 1 && Text[index + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(index + 1, 1);
                                        this.Select(index + 1, 0);
                                    }
                                    else if (index > 0)
                                    {
                                        // Otherwise searches back through the current group only
                                        // (stopping at a separator) for a placeholder to drop.
                                        // Typing '2' at offset 3 of "__1.___" gives "__12.___",
                                        // and removing index 1 yields "_12.___".
                                        for (int i = (index-1); i >=0; i--)
                                        {
                                            if (Text[i] == m_IPSeparator)
                                                break;
                                            if (Text[i] == m_placeHolder)
                                            {
                                                Text = Text.Remove(i, 1);
                                                index--;
                                                break;
                                            }
                                        }
                                        // Puts the caret at the change offset, which now follows
                                        // the typed digit since one earlier placeholder was
                                        // removed.
                                        this.Select(textChanges[0].Offset, 0);
                                    }

                                    break;
                                case ValueCheckType.Time:
                                    // Time mode uses the same two-step placeholder removal as IP,
                                    // bounded by ':' instead of '.'.
                                    if (index < Text.Length - 1 && Text[index + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(index + 1, 1);
                                        this.Select(index + 1, 0);
                                    }
                                    else if (index > 0)
                                    {
                                        for (int i = (index - 1); i >= 0; i--)
                                        {
                                            if (Text[i] == m_TimeSeparator)
                                                break;
                                            if (Text[i] == m_placeHolder)
                                            {
                                                Text = Text.Remove(i, 1);
                                                index--;
                                                break;
                                            }
                                        }
                                        this.Select(textChanges[0].Offset, 0);
                                    }
                                    break;
                                case ValueCheckType.MAC:
                                    // MAC and MachineCode check only the character after and the
                                    // one directly before the typed position, without scanning the
                                    // group.
                                    if (index < Text.Length - 1 && Text[index + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(index + 1, 1);
                                        this.Select(index + 1, 0);
                                    }
                                    else if (index > 0)
                                    {
                                        if (Text[index - 1] == m_placeHolder)
                                        {
                                            Text = Text.Remove(index - 1, 1);
                                            this.Select(index, 0);
                                            index--;
                                        }
                                    }
                                    break;
                                case ValueCheckType.MachineCode:
                                    if (index < Text.Length - 1 && Text[index + 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(index + 1, 1);
                                        this.Select(index + 1, 0);
                                    }
                                    else if (index > 0 && Text[index - 1] == m_placeHolder)
                                    {
                                        Text = Text.Remove(index - 1, 1);
                                        this.Select(index, 0);
                                        index--;
                                    }

                                    break;
                            }
                        }
                        // Validation runs on the normalised text. On failure the snapshot from
                        // OnPreviewKeyDown is restored and the caret is repositioned.
                        if (!Verify(Text))
                        {
                            // Assigned while m_doTextChangeEvent is false, so this restore does
                            // not re-enter the handler.
                            Text = m_oldText;
                            if (textChanges[0].AddedLength > 0)
                            {
                                switch (this.CheckType)
                                {
                                    case ValueCheckType.IP:
                                        // A rejected '.' is treated as "go to next group":
                                        // LocateCursor with an always-true condition and
                                        // ignorePlaceHolder jumps regardless of how full the
                                        // current group is.
                                        if (m_inputKey == Key.Decimal || m_inputKey == Key.OemPeriod)
                                        {
                                            this.LocateCursor((arg1, arg2) => true, index, m_IPSeparator, true);
                                            // Still at 0 here when LocateCursor found no later
                                            // separator; the caret then goes to the end of the
                                            // first group.
                                            if (this.SelectionStart == 0)
                                            {
                                                this.Select(3, 0);
                                            }

                                            return;
                                        }
                                        string tipText = "";
                                        if(!this.IsSubNetMask)
                                        {
                                            // Outside subnet mode, a change at or before the first
                                            // dot gets the 1-255 tip and any later group the 0-255
                                            // tip.
                                            int dotIndex = this.Text.IndexOf(m_IPSeparator);
                                            if (textChanges[0].Offset <= dotIndex)
                                            {
                                                tipText = "此段的IP地址范围为:1-255";
                                            }
                                            else
                                            {
                                                tipText = "此段的IP地址范围为:0-255";
                                            }
                                        }
                                        else
                                        {
                                            tipText = "此段的IP地址范围为:0-255";
                                        }
                                        this.ShowToolTip(tipText);
                                        // Moves past the rejected position; the Select after the
                                        // switch applies it.
                                        index++;
                                        break;
                                    case ValueCheckType.Time:
                                        // Key.Oem1 is the key Time mode treats as a ':' separator
                                        // press, mirroring the '.' handling for IP.
                                        if (m_inputKey == Key.Oem1)
                                        {
                                            this.LocateCursor((arg1, arg2) => true, index, m_TimeSeparator, true);
                                            if (this.SelectionStart == 0)
                                            {
                                                this.Select(2, 0);
                                            }
                                            return;
                                        }
                                        string timeText = "";
                                        int ddotIndex = this.Text.IndexOf(m_TimeSeparator);
                                        // A change in the first group gets the hour tip (0-23),
                                        // any later group the 0-59 tip.
                                        if (textChanges[0].Offset <= ddotIndex)
                                        {
                                            timeText = "此段的时间范围为:0-23";
                                        }
                                        else
                                        {
                                            timeText = "此段的时间范围为:0-59";
                                        }
                                        this.ShowToolTip(timeText);
                                        index++;
                                        break;
                                    case ValueCheckType.MAC:
                                        // A rejected minus key advances to the next MAC group and
                                        // selects it instead of showing a tip.
                                        if (m_inputKey == Key.Subtract || m_inputKey == Key.OemMinus)
                                        {
                                            this.SelectContentBetween((arg1, arg2) => true, index, m_MACSeparator, true);
                                            return;
                                        }
                                        this.ShowToolTip("MAC地址形式为:00.00.00.00.00.00");
                                        break;
                                    case ValueCheckType.Numeric:
                                        // Only digit keys show the range tip; a rejected non-digit
                                        // is silently undone.
                                        if (((m_inputKey >= Key.D0 && m_inputKey <= Key.D9) || (m_inputKey >= Key.NumPad0 && m_inputKey <= Key.NumPad9)))
                                        {
                                            string tip = "";
                                            // Each bound appears only if it is not -1; with both
                                            // at -1 no tip is shown.
                                            if (MinValue != -1)
                                            {
                                                tip = string.Format("数值最小为:{0}", MinValue);

                                            }
                                            if (MaxValue != -1)
                                            {
                                                tip += string.Format("数值最大为:{0}", MaxValue);
                                            }
                                            if (tip != "")
                                            {
                                                this.ShowToolTip(tip);
                                            }
                                        }
                                        break;
                                }
                            }
                            else
                            {

                                switch (this.CheckType)
                                {
                                    case ValueCheckType.IP:
                                        // A reverted Backspace that removed a separator leaves
                                        // index one past it; stepping back puts the caret just
                                        // before the separator.
                                        if (m_inputKey == Key.Back && textChanges[0].RemovedLength == 1)
                                        {
                                            if (m_oldText.Substring(textChanges[0].Offset, 1) == m_IPSeparator.ToString())
                                            {
                                                index--;
                                            }
                                        }
                                        break;
                                    case ValueCheckType.Time:
                                        if (m_inputKey == Key.Back && textChanges[0].RemovedLength == 1)
                                        {
                                            if (m_oldText.Substring(textChanges[0].Offset, 1) == m_TimeSeparator.ToString())
                                            {
                                                index--;
                                            }
                                        }
                                        break;
                                    case ValueCheckType.MAC:
                                        if (m_inputKey == Key.Back && textChanges[0].RemovedLength == 1)
                                        {
                                            if (m_oldText.Substring(textChanges[0].Offset, 1) == m_MACSeparator.ToString())
                                            {
                                                index--;
                                            }
                                        }
                                        break;
                                }
                            }
                            // Final caret position for every rejected edit, using the index
                            // adjusted above.
                            this.Select(index, 0);
                        }
                        else
                        {
                            // After a valid single-character entry, auto-advance to the next group
                            // once the current group holds no placeholder.
                            if (textChanges[0].AddedLength == 1)
                            {
                                switch (this.CheckType)
                                {
                                    case ValueCheckType.IP:
                                        // The condition next - previous == 4 accepts only a 3-wide
                                        // group; the first group qualifies because previousIndex
                                        // is -1 (3 - (-1) = 4).
                                        LocateCursor((arg1, arg2) => arg1 - arg2 == 4, index, m_IPSeparator);
                                        break;
                                    case ValueCheckType.Time:
                                        LocateCursor((arg1, arg2) => arg1 - arg2 == 3, index, m_TimeSeparator);
                                        break;
                                    case ValueCheckType.MAC:
                                        // 2-wide MAC group: separators three apart. The next
                                        // group's two characters are selected so typing overwrites
                                        // them.
                                        SelectContentBetween((arg1, arg2) => arg1 - arg2 == 3, index, m_MACSeparator);
                                        break;
                                }
                            }
                            // The text is shorter than its layout needs, so offset placeholders
                            // are put back to keep every group its fixed width.
                            if (offset > 0)
                            {
                                int srcIndex;
                                switch (this.CheckType)
                                {
                                    case ValueCheckType.IP:
                                        if (m_inputKey != Key.Back && m_inputKey != Key.Delete)
                                        {
                                            // Finds the separator before the changed position.
                                            // Inserting right after it pads the group on the left.
                                            // Backspace on "192.168…" at caret 7 gives "192.16…",
                                            // refilled to "192._16…" with the caret at 7.
                                            srcIndex = FindPreviousIndex(Text, textChanges[0].Offset - 1, m_IPSeparator);
                                            Text = Text.Insert(srcIndex + 1, "".PadLeft(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset + textChanges[0].RemovedLength, 0);
                                        }
                                        else
                                        {
                                            srcIndex = FindPreviousIndex(Text, textChanges[0].Offset - 1, m_IPSeparator);
                                            Text = Text.Insert(srcIndex + 1, "".PadLeft(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset + textChanges[0].RemovedLength, 0);

                                        }

                                        if (m_inputKey == Key.Back)
                                        {
                                            // Backspace in a group that was already all
                                            // placeholders sends the caret to just before the
                                            // previous separator, i.e. into the previous group.
                                            if (srcIndex != -1)
                                            {
                                                if (m_oldText.Substring(srcIndex + 1, 3) == "".PadLeft(3, m_placeHolder))
                                                {
                                                    this.Select(srcIndex, 0);
                                                }
                                            }
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            // Delete keeps the caret where the deletion started.
                                            this.Select(index, 0);
                                        }
                                        break;
                                    case ValueCheckType.Time:
                                        if (m_inputKey != Key.Back && m_inputKey != Key.Delete)
                                        {
                                            // Same left-padding refill as IP, using ':' and 2-wide
                                            // groups.
                                            srcIndex = FindPreviousIndex(Text, textChanges[0].Offset - 1, m_TimeSeparator);
                                            Text = Text.Insert(srcIndex + 1, "".PadLeft(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset + textChanges[0].RemovedLength, 0);
                                        }
                                        else
                                        {
                                            srcIndex = FindPreviousIndex(Text, textChanges[0].Offset - 1, m_TimeSeparator);
                                            Text = Text.Insert(srcIndex + 1, "".PadLeft(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset + textChanges[0].RemovedLength, 0);

                                        }

                                        if (m_inputKey == Key.Back)
                                        {
                                            if (srcIndex != -1)
                                            {
                                                // An empty 2-wide time group on Backspace moves the
                                                // caret back across its separator.
                                                if (m_oldText.Substring(srcIndex + 1, 2) == "".PadLeft(2, m_placeHolder))
                                                {
                                                    this.Select(srcIndex, 0);
                                                }
                                            }
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            this.Select(index, 0);
                                        }
                                        break;
                                    case ValueCheckType.MAC:
                                        if (m_inputKey != Key.Back && m_inputKey != Key.Delete)
                                        {
                                            // MAC refills to the right of the typed position
                                            // rather than at the group start, keeping the typed
                                            // character at the cursor.
                                            Text = Text.Insert(textChanges[0].Offset + 1, "".PadRight(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset + 1, 0);
                                        }
                                        else
                                        {
                                            Text = Text.Insert(textChanges[0].Offset, "".PadRight(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset, 0);

                                        }

                                        if (m_inputKey == Key.Back)
                                        {
                                            // Backspace moves the caret left by the number of
                                            // characters lost.
                                            this.Select(index - offset, 0);
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            this.Select(index, 0);
                                        }
                                        break;
                                    case ValueCheckType.MachineCode:
                                        if (m_inputKey != Key.Back && m_inputKey != Key.Delete)
                                        {
                                            // MachineCode is one flat run, so placeholders are
                                            // reinserted right after the added text to restore the
                                            // 32-character width.
                                            Text = Text.Insert(textChanges[0].Offset + textChanges[0].AddedLength, "".PadRight(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset + textChanges[0].AddedLength, 0);
                                        }
                                        else
                                        {
                                            Text = Text.Insert(textChanges[0].Offset, "".PadRight(offset, m_placeHolder));
                                            this.Select(textChanges[0].Offset, 0);
                                        }

                                        if (m_inputKey == Key.Back)
                                        {
                                            this.Select(index - offset, 0);
                                        }
                                        else if (m_inputKey == Key.Delete)
                                        {
                                            this.Select(index, 0);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs after every non-Decimal edit. It re-arms the guard and mirrors the text
                    // into Value, even when the edit was rolled back.
                    m_doTextChangeEvent = true;
                    string tempValue = "";
                    if (CheckType != ValueCheckType.MachineCode)
                    {
                        tempValue = Text.Replace(m_placeHolder.ToString(), "");
                    }
                    else
                    {
                        // MachineCode keeps one character per position, with spaces for unfilled
                        // ones, so Value stays 32 long.
                        tempValue = Text.Replace(m_placeHolder.ToString(), " ");
                    }
                    
                    
                    if (Value != tempValue)
                    {
                        // Stops the Value-changed callback from reformatting Text while this
                        // change is pushed out.
                        m_doValueChangedMonitor = false;
                        // Kept as the pending value that UpdateValue commits on Enter or focus
                        // loss.
                        m_tempValue = tempValue;
                        // Value is set right away when the control is unfocused or for the numeric
                        // types. Other types wait for UpdateValue so bindings do not see
                        // half-typed addresses.
                        if (!IsFocused || CheckType == ValueCheckType.Numeric || CheckType == ValueCheckType.Decimal || CheckType == ValueCheckType.Double)
                        {
                            Value = m_tempValue;
                        }
                        m_doValueChangedMonitor = true;
                    }
                }
            }
        }
        /// <summary>
        /// 显示ToolTip
        /// </summary>
        /// <param name="toolTipText"></param>
        private void ShowToolTip(string toolTipText)
        {
                // Queued on the dispatcher so the tip is built after the current text-change
                // handling has finished.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    System.Windows.Controls.ToolTip ResultToolTip = new System.Windows.Controls.ToolTip();
                    ResultToolTip.Content = toolTipText;
                    ResultToolTip.PlacementTarget = this;
                    ResultToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                    this.ToolTip = ResultToolTip;
                    ResultToolTip.HorizontalOffset = 0;
                    // RelativePoint with a vertical offset of ActualHeight places the tip directly
                    // under the control's top-left corner.
                    ResultToolTip.VerticalOffset = this.ActualHeight;
                    ResultToolTip.IsOpen = true;

                    ResultToolTip.FontSize = 18;

                    // Clears the ToolTip property once this tip hides, so a plain hover does not
                    // reopen the old message.
                    ResultToolTip.IsVisibleChanged += (sender, e) =>
                    {
                        if (!ResultToolTip.IsVisible)
                        {
                            this.ToolTip = null;
                        }
                    };

                    this.ToolTipClosing += (sender, e) =>
                        {
                            this.ToolTip = null;
                        };

                    var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
                    // The tip closes itself two seconds after it opens.
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
                    dispatcherTimer.Tick += (sender, e) =>
                    {
                        ResultToolTip.IsOpen = false;
                    };
                    dispatcherTimer.IsEnabled = true;
                }), null);
        }

        /// <summary>
        /// 选择指定位置分隔符间的内容
        /// </summary>
        /// <param name="startIndex"></param>
        private void SelectContentBetween(Func<int, int, bool> condition, int startIndex, char chr, bool ignorePlaceHolder = false)
        {
            int previousIndex = -1;
            int nextIndex = -1;
            int selectionStart = 0;
            int selectionLength = 0;
            int tempIndex = 0;
            nextIndex = FindNextIndex(this.Text, startIndex, chr);
            previousIndex = FindPreviousIndex(this.Text, startIndex, chr);
            if (nextIndex != -1)
            {
                // First placeholder at or after the current group's start. -1, or a position past
                // nextIndex, means the current group is full.
                tempIndex = this.Text.IndexOf(m_placeHolder, previousIndex + 1);
                if (ignorePlaceHolder || tempIndex == -1 || tempIndex > nextIndex)
                {
                    if (condition != null && condition(nextIndex , previousIndex))
                    {
                        selectionStart = nextIndex + 1;
                        previousIndex = nextIndex;
                        nextIndex = FindNextIndex(this.Text, nextIndex + 1, chr);
                        if (nextIndex != -1)
                        {
                            if (previousIndex != -1)
                            {
                                // Length between two separators. For "ab.__.__…" at index 1 this
                                // selects (3, 2), the second group.
                                selectionLength = nextIndex - previousIndex - 1;
                            }
                        }
                        else
                        {
                            // When the next group is the last one, the length runs from the last
                            // separator to the end of the text.
                            selectionLength = this.Text.Length - 1 - this.Text.LastIndexOf(chr);
                        }
                        this.Select(selectionStart, selectionLength);
                    }
                }
            }
        }
        /// <summary>
        /// Same gating as SelectContentBetween, but it selects a fixed three characters ending at
        /// the separator that closes the next group, or at the end of the text. The width is 3
        /// whatever the separator is.
        /// </summary>
        private void LocateCursor(Func<int, int, bool> condition, int startIndex, char chr, bool ignorePlaceHolder = false)
        {
            int previousIndex = -1;
            int nextIndex = -1;
            int selectionStart = 0;

            nextIndex = FindNextIndex(this.Text, startIndex, chr);
            previousIndex = FindPreviousIndex(this.Text, startIndex, chr);
            if (nextIndex != -1)
            {
                // Reused as a probe: the first placeholder at or after the current group's start
                // decides whether the group is full.
                selectionStart = this.Text.IndexOf(m_placeHolder, previousIndex + 1);
                if (ignorePlaceHolder || selectionStart == -1 || selectionStart > nextIndex)
                {
                    if (condition != null && condition(nextIndex, previousIndex))
                    {
                        selectionStart = nextIndex + 1;
                        previousIndex = nextIndex;
                        nextIndex = FindNextIndex(this.Text, nextIndex + 1, chr);
                        if (nextIndex != -1)
                        {
                            selectionStart = nextIndex;
                        }
                        else
                        {
                            selectionStart = this.Text.Length ;
                        }
                        // For "192.___.___.___" at index 2 the next group closes at 7, so (4, 3)
                        // is selected.
                        this.Select(selectionStart - 3, 3);
                    }
                }
            }
        }
        /// <summary>
        /// 查找下一个位置
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startIndex"></param>
        /// <param name="chr"></param>
        /// <returns></returns>
        private int FindNextIndex(string text, int startIndex, char chr)
        {
            int result = -1;
            int len = text.Length;
            if (startIndex >= 0 && startIndex < len)
            {
                for (int i = startIndex; i < len; i++)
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
        /// 查找上一个位置
        /// </summary>
        /// <param name="text"></param>
        /// <param name="startIndex"></param>
        /// <param name="chr"></param>
        /// <returns></returns>
        private int FindPreviousIndex(string text, int startIndex, char chr)
        {
            int result = -1;
            int len = text.Length;
            if (startIndex >= 0 && startIndex < len)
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
        /// 更新值
        /// </summary>
        private void UpdateValue()
        {
            if (Value != m_tempValue && m_tempValue != null)
            {
                // Keeps the Value-changed callback from rewriting Text during the commit.
                m_doValueChangedMonitor = false;
                double temp = 0;
                // Double text that double.TryParse rejects, such as "" or "-", is reset to "0" in
                // both Text and Value.
                if (CheckType == ValueCheckType.Double && !double.TryParse(m_tempValue, out temp))
                {
                    // Blocks OnTextChanged so this reset is not itself processed as an edit.
                    m_doTextChangeEvent = false;
                    m_tempValue = "0";
                    Text = m_tempValue;
                    SelectionStart = Text.Length;
                    SelectionLength = 0;
                    m_doTextChangeEvent = true;
                }
                Value = m_tempValue;
                m_isManualValueInited = true;
                m_doValueChangedMonitor = true;
            }
        }

        /// <summary>
        /// 丢失焦点时，更新值
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Base handling runs first; the commit follows.
            base.OnLostFocus(e);
            UpdateValue();
        }

        /// <summary>
        /// 按键时触发事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Enter commits the pending value, the same as leaving the control.
            if (e.Key == Key.Return)
            {
                UpdateValue();
            }
        }

        /// <summary>
        /// After focus arrives, puts the caret at a useful starting spot for each masked type: end
        /// of the first IP or time group, the first MAC pair selected, or the whole machine code
        /// selected.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (Application.Current != null)
            {
                // Deferred through the dispatcher so the selection is set after the TextBox's own
                // focus handling has placed the caret.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        switch (this.CheckType)
                        {
                            case ValueCheckType.None:
                                break;
                            case ValueCheckType.Numeric:
                                break;
                            case ValueCheckType.Decimal:
                                break;
                            case ValueCheckType.Double:
                                break;
                            case ValueCheckType.IP:
                                this.Select(3, 0);
                                break;
                            case ValueCheckType.MAC:
                                this.Select(0, 2);
                                break;
                            case ValueCheckType.MachineCode:
                                this.SelectAll();
                                break;
                            case ValueCheckType.Time:
                                this.Select(2, 0);
                                break;
                            default:
                                break;
                        }
                    }
                }));
            }
        }
        #endregion
        #region Variables
        /// <summary>
        /// Regex per check type, filled in the constructor. It has no Decimal entry, so Decimal
        /// text is checked only by decimal.TryParse in OnTextChanged.
        /// </summary>
        private Dictionary<ValueCheckType, string> m_patterns;

        /// <summary>
        /// Text captured in OnPreviewKeyDown, used to undo an edit that fails Verify.
        /// </summary>
        private string m_oldText;
        private Key m_inputKey;
        /// <summary>
        /// Placeholder-stripped text from the latest edit, waiting to be committed to Value; the
        /// Value callback resyncs it.
        /// </summary>
        private string m_tempValue;
        private bool m_isManualValueInited;
        /// <summary>
        /// IP and MAC both use '.', so their split, search and padding logic differs only in group
        /// width and count.
        /// </summary>
        private readonly char m_IPSeparator = '.';
        private readonly char m_MACSeparator = '.';
        private readonly char m_TimeSeparator = ':';
        /// <summary>
        /// Marks an unfilled position in every masked layout; it is stripped or replaced by spaces
        /// when copied to Value.
        /// </summary>
        private readonly char m_placeHolder = '_';
        private readonly string m_defaultIPText;
        private readonly string m_defaultMACText;
        private readonly string m_defaultMachineCodeText;
        private readonly string m_defaultTimeText;
        /// <summary>
        /// Same octet rule for all four groups, used by Verify when IsSubNetMask is true.
        /// </summary>
        private readonly string m_subNetMask = @"^([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))(\.([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))){3}$";
        /// <summary>
        /// Re-entry guard: while false, OnTextChanged ignores changes, so the code can set Text
        /// without triggering itself.
        /// </summary>
        private bool m_doTextChangeEvent = true;
        /// <summary>
        /// While false, the Value-changed callback returns without touching Text, used when the
        /// control itself pushes a value.
        /// </summary>
        private bool m_doValueChangedMonitor = true;
        #endregion


        #region 依赖项属性注册
        /// <summary>
        /// 最小值属性
        /// </summary>
        public static readonly DependencyProperty MinValueProperty= DependencyProperty.Register("MinValue", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(-1));

        /// <summary>
        /// 最大值属性
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(-1));

        /// <summary>
        /// 验证类型属性
        /// </summary>
        public static readonly DependencyProperty CheckTypeProperty = DependencyProperty.Register("CheckType", typeof(ValueCheckType), typeof(ValueEditor), new UIPropertyMetadata(ValueCheckType.None, (sender, e) =>
        {
            // On a CheckType change, Text is reset to the new type's placeholder template; types
            // without one get an empty string. Value is not changed here.
            if (e.Property.Name == "CheckType")
            {
                var target = sender as ValueEditor;
                if (target != null)
                {
                    try
                    {
                        // Suppresses OnTextChanged so the template is not processed as user input.
                        target.m_doTextChangeEvent = false;
                        string initialText = "";
                        switch (target.CheckType)
                        {
                            case ValueCheckType.IP:
                                initialText = target.m_defaultIPText;
                                break;
                            case ValueCheckType.MAC:
                                initialText = target.m_defaultMACText;
                                break;
                            case ValueCheckType.MachineCode:
                                initialText = target.m_defaultMachineCodeText;
                                break;
                            case ValueCheckType.Time:
                                initialText = target.m_defaultTimeText;
                                break;
                        }
                        target.Text = initialText;
                    }
                    finally
                    {
                        // Re-arms text handling even if setting Text throws.
                        if(target!=null)
                            target.m_doTextChangeEvent = true;
                    }
                }
            }
        }));

        /// <summary>
        /// 整数长度
        /// </summary>
        public static readonly DependencyProperty NumberLengthProperty = DependencyProperty.Register("NumberLength", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(10000));

        /// <summary>
        /// 小数精度
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(2));

        /// <summary>
        /// 当前设定值
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",typeof(string),typeof(ValueEditor),new FrameworkPropertyMetadata("", System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (sender, e) =>
        {
            // Rebuilds the displayed layout from a value set from outside, for example through a
            // binding. Changes the control pushes itself are skipped by the
            // m_doValueChangedMonitor check.
            var target = sender as ValueEditor;
            if (target != null && e.Property.Name == "Value")
            {
                try
                {
                    // Returning inside the try still runs the finally block, which resyncs
                    // m_tempValue with Value.
                    if (!target.m_doValueChangedMonitor)
                        return;
                    target.m_doTextChangeEvent = false;
                    string value = target.Value;
                    // An empty value shows the type's blank form: the placeholder template, or for
                    // Numeric MinValue when positive and "0" otherwise.
                    if (string.IsNullOrEmpty(value))
                    {
                        switch (target.CheckType)
                        {
                            case ValueCheckType.IP:
                                value = target.m_defaultIPText;
                                break;
                            case ValueCheckType.MAC:
                                value = target.m_defaultMACText;
                                break;
                            case ValueCheckType.None:
                                value = "";
                                break;
                            case ValueCheckType.Numeric:
                                value = Convert.ToString(target.MinValue>0?target.MinValue:0);
                                break;
                            case ValueCheckType.Double:
                                value = "0";
                                break;
                            case ValueCheckType.MachineCode:
                                value = target.m_defaultMachineCodeText;
                                break;
                            case ValueCheckType.Time:
                                value = target.m_defaultTimeText;
                                break;
                        }
                    }
                    string formatedText = "";
                    switch (target.CheckType)
                    {
                        case ValueCheckType.IP:
                            string[] ipStrs = value.Split(target.m_IPSeparator);
                            if (ipStrs.Length == 4)
                            {
                                StringBuilder sb = new StringBuilder();
                                for (int i = 0; i < ipStrs.Length; i++)
                                {
                                    sb.Append(ipStrs[i].PadLeft(3, target.m_placeHolder));
                                    if(i < ipStrs.Length -1)
                                        sb.Append(target.m_IPSeparator);
                                }
                                formatedText = sb.ToString();
                                bool verify = target.Verify(formatedText);
                                if (!verify)
                                {
                                    formatedText = target.m_defaultIPText;
                                }
                            }
                            else
                            {
                                formatedText = target.m_defaultIPText;
                            }
                            if (target.Text != formatedText)
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = formatedText;
                                target.m_doTextChangeEvent = true;
                            }
                            break;
                        case ValueCheckType.MAC:
                            // Six pairs are each left-padded to width 2; any other count, or text
                            // Verify rejects, falls back to the empty MAC template.
                            string[] macStrs = value.Split(target.m_MACSeparator);
                            if (macStrs.Length == 6)
                            {
                                StringBuilder sb = new StringBuilder();
                                for (int i = 0; i < macStrs.Length; i++)
                                {
                                    sb.Append(macStrs[i].PadLeft(2, target.m_placeHolder));
                                    if (i < macStrs.Length - 1)
                                        sb.Append(target.m_MACSeparator);
                                }
                                formatedText = sb.ToString();
                                bool verify = target.Verify(formatedText);
                                if (!verify)
                                {
                                    formatedText = target.m_defaultMACText;
                                }
                            }
                            else
                            {
                                formatedText = target.m_defaultMACText;
                            }
                            if (target.Text != formatedText)
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = formatedText;
                                target.m_doTextChangeEvent = true;
                            }
                            break;
                        case ValueCheckType.None:
                            target.m_doTextChangeEvent = false;
                            target.Text = value;
                            target.m_doTextChangeEvent = true;
                            break;
                        case ValueCheckType.Numeric:
                            // Numeric and Double values reach Text only if Verify accepts them;
                            // otherwise the current text stays as it is.
                            bool  ret = target.Verify(value);
                            if (ret)
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = value;
                                target.m_doTextChangeEvent = true;
                            }
                            break;
                        case ValueCheckType.Double:
                            ret = target.Verify(value);
                            if (ret)
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = value;
                                target.m_doTextChangeEvent = true;
                            }
                            break;
                        case ValueCheckType.MachineCode:
                            // Shown as given when it passes the 0-32 hex-or-placeholder pattern,
                            // so a short code such as "abc" is displayed without padding.
                            if (target.Verify(value))
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = value;
                                target.m_doTextChangeEvent = true;
                            }
                            else
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = target.m_defaultMachineCodeText;
                                target.m_doTextChangeEvent = true;
                            }
                            break;
                        case ValueCheckType.Time:
                            // Three parts are each padded to width 2, so "9:5:0" becomes
                            // "_9:_5:_0"; anything else shows the empty time template.
                            string[] strs = value.Split(target.m_TimeSeparator);
                            if (strs.Length == 3)
                            {
                                StringBuilder sb = new StringBuilder();
                                for (int i = 0; i < strs.Length; i++)
                                {
                                    sb.Append(strs[i].PadLeft(2, target.m_placeHolder));
                                    if (i < strs.Length - 1)
                                        sb.Append(target.m_TimeSeparator);
                                }
                                formatedText = sb.ToString();
                                bool verify = target.Verify(formatedText);
                                if (!verify)
                                {
                                    formatedText = target.m_defaultTimeText;
                                }
                            }
                            else
                            {
                                formatedText = target.m_defaultTimeText;
                            }
                            if (target.Text != formatedText)
                            {
                                target.m_doTextChangeEvent = false;
                                target.Text = formatedText;
                                target.m_doTextChangeEvent = true;
                            }
                            break;
                    }
                }
                finally
                {
                    if (target != null)
                    {
                        target.m_doTextChangeEvent = true;
                        // Brings the pending value in line with Value, so a later UpdateValue has
                        // nothing stale to commit.
                        if (target.m_tempValue != target.Value)
                        {
                            target.m_tempValue = target.Value;
                        }
                    }
                }
            }
        }));

        /// <summary>
        /// 子网掩码模式
        /// </summary>
        public static readonly DependencyProperty IsSubNetMaskProperty = DependencyProperty.Register("IsSubNetMask",typeof(bool),typeof(ValueEditor), new UIPropertyMetadata(false));
        #endregion

    }
}
