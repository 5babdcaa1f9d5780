/*
 * Edits masked values in a WPF TextBox: IPv4 addresses, dot-separated hex groups (MAC), hh:mm:ss
 * times and 32-character hex machine codes, plus free text and numeric types. Empty positions show
 * as '_' placeholders, so the masked types keep a fixed layout while typing. Data flows inward
 * through the Value callback, which pads the value, checks it and writes Text. It flows outward
 * through OnPreviewKeyDown (saves the old text and key), OnTextChanged (repairs placeholders, runs
 * Verify, moves the caret) and UpdateValue (on focus loss or Enter). The flags m_doTextChangeEvent
 * and m_doValueChangedMonitor stop each direction from triggering the other, and m_tempValue holds
 * the edited value until it is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace LanraBex.DataTest
{
    public class ValueEditor : TextBox
    {

        /// <summary>
        /// Lower bound used by the Numeric tooltip, by GetMaskValue's range check and, when
        /// positive, as the display for an empty Numeric Value; -1 means no bound.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(-1));
        /// <summary>
        /// Upper bound with the same -1 convention as MinValue; it is shown in tooltips and checked
        /// by GetMaskValue, but Verify does not test it.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(-1));
        /// <summary>
        /// Changing CheckType replaces Text with that type's blank mask (for example
        /// "___.___.___.___" for IP), or with "" for types without a mask, so old content never has
        /// to fit the new pattern.
        /// </summary>
        public static readonly DependencyProperty CheckTypeProperty = DependencyProperty.Register("CheckType", typeof(ValueCheckType), typeof(ValueEditor), new UIPropertyMetadata(ValueCheckType.None,
        new PropertyChangedCallback((DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
        {
            if (e.Property.Name == "CheckType")
            {
                var _self = sender as ValueEditor;
                if (_self != null)
                {
                    try 
                    {
                        // Text is written while the flag is false, so OnTextChanged skips its
                        // repair logic and does not derive a value from the blank mask; the
                        // finally block restores the flag even if the assignment throws.
                        _self.m_doTextChangeEvent = false;
                        string s = "";
                        // None, Numeric, Double and Decimal have no case here, so s stays empty
                        // for them.
                        switch (_self.CheckType)
                        {
                            case ValueCheckType.IP:
                                s = _self.m_defaultIPText;
                                break;
                            case ValueCheckType.MAC:
                                s = _self.m_defaultMACText;
                                break;
                            case ValueCheckType.MachineCode:
                                s = _self.m_defaultMachineCodeText;
                                break;
                            case ValueCheckType.Time:
                                s = _self.m_defaultTimeText;
                                break;
                        }
                        _self.Text = s;
                    }
                    finally
                    {
                        if (_self != null)
                        {
                            _self.m_doTextChangeEvent = true;
                        }
                    }
                }
            }
        })));

        /// <summary>
        /// Maximum digit count for Numeric. Verify puts NumberLength - 1 into the pattern's repeat
        /// bound, so the default 10000 is effectively unlimited, and a value of 5 allows up to
        /// 99999.
        /// </summary>
        public static readonly DependencyProperty NumberLengthProperty = DependencyProperty.Register("NumberLength", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(10000));
        /// <summary>
        /// Maximum digits after the point for Double; with the default 2, "3.14" passes Verify and
        /// "3.141" does not.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register("Precision", typeof(int), typeof(ValueEditor), new UIPropertyMetadata(2));

        /// <summary>
        /// Binds two-way by default so a bound source receives edits. The callback turns an
        /// incoming Value into padded, checked Text. Edits made inside the control come back
        /// through UpdateValue or OnTextChanged with m_doValueChangedMonitor false, so the callback
        /// returns early for them.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ValueEditor), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        new PropertyChangedCallback((DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
        {
            var _self = sender as ValueEditor;
            if (_self != null && e.Property.Name == "Value")
            {
                try
                {
                    // Returning here still runs the finally block, so m_tempValue is synced to the
                    // value the control just pushed itself.
                    if (!_self.m_doValueChangedMonitor)
                    {
                        return;
                    }
                    _self.m_doTextChangeEvent = false;
                    string value = _self.Value;
                    
                    // An empty Value is replaced by the type's neutral display: the blank mask, ""
                    // or "0", or for Numeric the MinValue when it is positive (MinValue 5 shows
                    // "5"). Only the local copy changes; the Value property stays empty.
                    if (string.IsNullOrEmpty(value))
                    {
                        switch (_self.CheckType)
                        {
                            case ValueCheckType.IP:
                                value = _self.m_defaultIPText;
                                break;
                            case ValueCheckType.MAC:
                                value = _self.m_defaultMACText;
                                break;
                            case ValueCheckType.None:
                                value = "";
                                break;
                            case ValueCheckType.Numeric:
                                value = Convert.ToString(_self.MinValue > 0 ? _self.MinValue : 0);
                                break;
                            case ValueCheckType.Double:
                                value = "0";
                                break;
                            case ValueCheckType.MachineCode:
                                value = _self.m_defaultMachineCodeText;
                                break;
                            case ValueCheckType.Time:
                                value = _self.m_defaultTimeText;
                                break;
                        }
                    }

                    // text collects the padded form for the mask types; the other types write
                    // value directly.
                    string text = "";

                    switch (_self.CheckType)
                    {
                        case ValueCheckType.IP:
                            {
                                string[] sArr = value.Split(_self.m_IPSeparator);
                                if (sArr.Length == 4)
                                {
                                    var sb = new StringBuilder();
                                    for (int i = 0; i < sArr.Length; i++)
                                    {
                                        sb.Append(sArr[i].PadLeft(3, _self.m_placeHolder));
                                        if (i < sArr.Length - 1) { sb.Append(_self.m_IPSeparator); }
                                    }
                                    text = sb.ToString();
                                    if (!_self.Verify(text)) { text = _self.m_defaultIPText; }
                                }
                                else { text = _self.m_defaultIPText; }

                                // Text is assigned only when it differs, so a value that
                                // round-trips unchanged causes no Text update.
                                if (_self.Text != text)
                                {
                                    _self.m_doTextChangeEvent = false;
                                    _self.Text = text;
                                    _self.m_doTextChangeEvent = true;
                                }
                                break;
                            }
                        case ValueCheckType.MAC:
                            {
                                // Same as IP with six parts padded to two characters, e.g.
                                // "A.0B.C.D.E.F" becomes "_A.0B._C._D._E._F".
                                string[] sArr = value.Split(_self.m_MACSeparator);
                                if (sArr.Length == 6)
                                {
                                    var sb = new StringBuilder();
                                    for (int i = 0; i < sArr.Length; i++)
                                    {
                                        sb.Append(sArr[i].PadLeft(2, _self.m_placeHolder));
                                        if (i < sArr.Length - 1) { sb.Append(_self.m_MACSeparator); }
                                    }
                                    text = sb.ToString();
                                    if (!_self.Verify(text)) { text = _self.m_defaultMACText; }
                                }
                                else { text = _self.m_defaultMACText; }

                                if (_self.Text != text)
                                {
                                    _self.m_doTextChangeEvent = false;
                                    _self.Text = text;
                                    _self.m_doTextChangeEvent = true;
                                }
                                break;
                            }
                        // Free text is shown as given, without any check.
                        case ValueCheckType.None:
                            _self.m_doTextChangeEvent = false;
                            _self.Text = value;
                            _self.m_doTextChangeEvent = true;
                            break;
                        // Numeric and Double values that fail Verify leave the current Text as it
                        // is rather than showing a blank.
                        case ValueCheckType.Numeric:
                            if (_self.Verify(value))
                            {
                                _self.m_doTextChangeEvent = false;
                                _self.Text = value;
                                _self.m_doTextChangeEvent = true;
                            }
                            break;
                        case ValueCheckType.Double:
                            if (_self.Verify(value))
                            {
                                _self.m_doTextChangeEvent = false;
                                _self.Text = value;
                                _self.m_doTextChangeEvent = true;
                            }
                            break;
                        // A machine code is shown as given if it has at most 32 hex digits or
                        // placeholders; otherwise the 32-placeholder mask is shown. It is not
                        // padded.
                        case ValueCheckType.MachineCode:
                            {
                                if (_self.Verify(value))
                                {
                                    _self.m_doTextChangeEvent = false;
                                    _self.Text = value;
                                    _self.m_doTextChangeEvent = true;
                                }
                                else
                                {
                                    _self.m_doTextChangeEvent = false;
                                    _self.Text = _self.m_defaultMachineCodeText;
                                    _self.m_doTextChangeEvent = true;
                                }
                            }
                            break;
                        case ValueCheckType.Time:
                            {
                                // Time parts are padded to two characters, e.g. "9:5:0" becomes
                                // "_9:_5:_0"; anything other than three parts shows the blank
                                // mask.
                                string[] sArr = value.Split(_self.m_TimeSeparator);
                                if (sArr.Length == 3)
                                {
                                    var sb = new StringBuilder();
                                    for (int i = 0; i < sArr.Length; i++)
                                    {
                                        sb.Append(sArr[i].PadLeft(2, _self.m_placeHolder));
                                        if (i < sArr.Length - 1) { sb.Append(_self.m_TimeSeparator); }
                                    }
                                    text = sb.ToString();
                                    if (!_self.Verify(text)) { text = _self.m_defaultTimeText; }
                                }
                                else { text = _self.m_defaultTimeText; }

                                if (_self.Text != text)
                                {
                                    _self.m_doTextChangeEvent = false;
                                    _self.Text = text;
                                    _self.m_doTextChangeEvent = true;
                                }
                                break;
                            }
                    }
                }
                finally 
                {
                    if (_self != null) 
                    {
                        _self.m_doTextChangeEvent = true;
                        // Keeping m_tempValue equal to Value makes UpdateValue do nothing until
                        // the user edits again.
                        if (_self.m_tempValue != _self.Value) 
                        {
                            _self.m_tempValue = _self.Value;
                        }
                    }
                }
            }
        })));

        /// <summary>
        /// When true, Verify uses m_subNetMask for IP, and the IP range tooltip uses one message
        /// for every segment.
        /// </summary>
        public static readonly DependencyProperty IsSubNetMaskProperty = DependencyProperty.Register("IsSubNetMask", typeof(bool), typeof(ValueEditor), new UIPropertyMetadata(false));

        /// <summary>
        /// Regex per CheckType. The Numeric and Double entries are format strings that Verify
        /// completes on each call.
        /// </summary>
        private Dictionary<ValueCheckType, string> m_patterns;

        /// <summary>
        /// False while the control rewrites its own Text, so OnTextChanged ignores those changes
        /// instead of treating them as typing.
        /// </summary>
        private bool m_doTextChangeEvent = true;

        /// <summary>
        /// False while the control assigns Value itself, so the Value callback does not reformat
        /// Text from that value.
        /// </summary>
        private bool m_doValueChangedMonitor = true;



        /// <summary>
        /// Text captured in OnPreviewKeyDown; OnTextChanged restores it when an edit fails Verify.
        /// </summary>
        private string m_oldText;
        /// <summary>
        /// Key captured in OnPreviewKeyDown; OnTextChanged uses it to tell Backspace, Delete and
        /// typing apart and to detect separator keys.
        /// </summary>
        private Key m_inputKey;
        private readonly char m_IPSeparator = '.';
        private readonly char m_MACSeparator = '.';
        private readonly char m_TimeSeparator = ':';
        /// <summary>
        /// Marks an empty position. It is removed when deriving Value, or turned into a space for
        /// MachineCode.
        /// </summary>
        private readonly char m_placeHolder = '_';
        /// <summary>
        /// Latest edited value. OnTextChanged stores it while the control has focus, and
        /// UpdateValue copies it to Value.
        /// </summary>
        private string m_tempValue;
        private bool m_isManualValueInited;

        /// <summary>
        /// Blank masks built in the constructor; they are the fallback whenever a value cannot be
        /// formatted.
        /// </summary>
        private readonly string m_defaultIPText;
        private readonly string m_defaultMACText;
        private readonly string m_defaultMachineCodeText;
        private readonly string m_defaultTimeText;
        /// <summary>
        /// Subnet mask pattern: all four segments use the same 0-255 rule, with placeholders
        /// allowed in any position.
        /// </summary>
        private readonly string m_subNetMask = @"^([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))(\.([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))){3}$";

        /// <summary>
        /// Builds the blank masks from the separators: "___.___.___.___" (15 characters) for IP,
        /// "__.__.__.__.__.__" for MAC, "__:__:__" for Time and 32 placeholders for MachineCode.
        /// </summary>
        public ValueEditor()
        {
            this.m_defaultIPText = string.Format("___{0}___{0}___{0}___", m_IPSeparator);
            this.m_defaultMACText = string.Format("__{0}__{0}__{0}__{0}__{0}__", m_MACSeparator);
            this.m_defaultTimeText = string.Format("__{0}__{0}__", m_TimeSeparator);
            // PadLeft on a one-character string yields exactly 32 placeholders.
            this.m_defaultMachineCodeText = this.m_placeHolder.ToString().PadLeft(32, this.m_placeHolder);
           
            Pattern = "";
            m_patterns = new Dictionary<ValueCheckType, string>();
            m_patterns.Add(ValueCheckType.None, "");
            // IP segments are matched in their padded three-character form, so "__1" and "_12"
            // pass as well as "123".
            m_patterns.Add(ValueCheckType.IP, @"^([0-9_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-2_][\d_]|[5_][0-5_]))(\.([\d_]|[1-9_][\d_]|[1_][\d_]{2}|[2_]([0-4_][\d_]|[5_][0-5_]))){3}$");
            // Six groups of up to two hex digits or placeholders, separated by dots.
            m_patterns.Add(ValueCheckType.MAC, @"^([0-9a-fA-F_]{0,2})(\.([0-9a-fA-F_]{0,2})){5}$");
            // Doubled braces survive string.Format, and {0} becomes NumberLength - 1. Empty text
            // and a single "0" match; leading zeros such as "05" do not.
            m_patterns.Add(ValueCheckType.Numeric, @"^(0?|[1-9]\d{{0,{0}}})$");
            m_patterns.Add(ValueCheckType.MachineCode, @"^[0-9a-fA-F_]{0,32}$");
            // {0} becomes Precision. Empty text and a lone "-" match, so partial input can be
            // typed; a digit right after a leading zero does not, e.g. "05" fails while "0.5"
            // passes.
            m_patterns.Add(ValueCheckType.Double, @"^(([-0]?|-?[1-9]\d*?|-0)(\.\d{{0,{0}}})?)$");
            // Hours go up to 23 and minutes and seconds up to 59, with placeholders allowed.
            // "23:59:59" and "_9:__:__" pass; "24:00:00" fails.
            m_patterns.Add(ValueCheckType.Time, @"^([\d_]|[01_][\d_]|[2_][0-3_])(:([\d_]|[0-5_][\d_])){2}$");
            
            // The Loaded handler only detaches itself.
            this.Loaded += new RoutedEventHandler(ValueEditor_Loaded);
        }

        void ValueEditor_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ValueEditor_Loaded);
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public ValueCheckType CheckType
        {
            get { return (ValueCheckType)GetValue(CheckTypeProperty); }
            set { SetValue(CheckTypeProperty, value); }
        }

        public int NumberLength
        {
            get { return (int)GetValue(NumberLengthProperty); }
            set { SetValue(NumberLengthProperty, value); }
        }

        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// Typed edits reach Value through UpdateValue when focus is lost or Enter is pressed, or
        /// from OnTextChanged when the control is not focused.
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsSubNetMask
        {
            get { return (bool)GetValue(IsSubNetMaskProperty); }
            set { SetValue(IsSubNetMaskProperty, value); }
        }

        public string Pattern { get; set; }

        /// <summary>
        /// Matches text against the regex for the current CheckType. Null gives false and None
        /// accepts anything. Numeric and Double patterns are completed from NumberLength and
        /// Precision on each call. OnTextChanged calls it after every edit, and the Value callback
        /// calls it for each incoming value. Being virtual, a subclass can replace the rules.
        /// </summary>
        public virtual bool Verify(string text)
        {
            bool bVerified = false;

            if (text != null)
            {
                string pattern = this.m_patterns[this.CheckType];
                switch (this.CheckType)
                {
                    case ValueCheckType.IP:
                        if (IsSubNetMask)
                            bVerified = Regex.IsMatch(text, m_subNetMask);                    
                        else
                            bVerified = Regex.IsMatch(text, pattern);
                        break;
                    case ValueCheckType.MAC:
                        bVerified = Regex.IsMatch(text, pattern);
                        break;
                    case ValueCheckType.None:
                        bVerified = true;
                        break;
                    case ValueCheckType.Numeric:
                        bVerified = Regex.IsMatch(text, string.Format(pattern, NumberLength - 1));
                        break;
                    case ValueCheckType.Double:
                        bVerified = Regex.IsMatch(text, string.Format(pattern, Precision));
                        break;
                    case ValueCheckType.MachineCode:
                        //32位，最多包含16个字节
                        bVerified = Regex.IsMatch(text, pattern);
                        break;
                    case ValueCheckType.Time:
                        bVerified = Regex.IsMatch(text, pattern);
                        break;
                }
            }
            return bVerified;
        }

        /// <summary>
        /// Runs before the text changes, so OnTextChanged can restore m_oldText and knows which key
        /// caused the change. Changes that arrive without a key press see whatever these fields
        /// held from the last key. The base method is not called.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            this.m_oldText = this.Text;
            this.m_inputKey = e.Key;
           
        }

        /// <summary>
        /// The empty override means TextBox.OnKeyDown is not run for this control.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Central edit handler. It reads only the first TextChange and keeps masks at a fixed
        /// length: one placeholder is removed for each typed character and placeholders are
        /// reinserted for each deleted one. Edits that fail Verify are undone by restoring
        /// m_oldText, and the caret is moved between segments. The finally block derives the plain
        /// value for m_tempValue, and for Value when the control is not focused.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (this.m_doTextChangeEvent)
            {                
                // Decimal has no mask. Text that decimal.TryParse rejects is replaced by the
                // previous text, and the caret moves back one place.
                if (this.CheckType == ValueCheckType.Decimal)
                {
                    int pos = this.SelectionStart;
                    decimal dec;
                    if (!decimal.TryParse(this.Text, out dec))
                    {
                        this.Text = m_oldText;                        
                        this.SelectionStart = pos == 0 ? 0 : pos - 1;
                    }
                }
                else
                {
                    try
                    {
                        // Each Text assignment below would re-enter this method; the flag makes
                        // those nested calls return without doing anything.
                        this.m_doTextChangeEvent = false;

                        TextChange[] changes = new TextChange[e.Changes.Count];
                        e.Changes.CopyTo(changes, 0);

                        // index starts at the change offset. For a pure deletion it becomes offset
                        // + removed, the caret position before the key: Backspace after the third
                        // character of "123." gives offset 2, removed 1, index 3.
                        int index = changes[0].Offset;
                        // repCount is the net count of removed characters, which is the number of
                        // placeholders to reinsert. Selecting three characters and typing one
                        // gives 2; typing with no selection gives -1.
                        int repCount = changes[0].RemovedLength - changes[0].AddedLength;

                        index += changes[0].AddedLength == 0 ? changes[0].RemovedLength : 0;

                        if (changes[0].AddedLength > 0 || changes[0].RemovedLength > 0)
                        {
                            var sb = new StringBuilder(this.Text);

                            // Eight characters pasted as the entire MAC text get separators
                            // inserted at 2, 5 and 8, so "AABBCCDD" becomes "AA.BB.CC.DD".
                            if (this.CheckType == ValueCheckType.MAC && sb.Length == 8 && changes[0].AddedLength == 8)
                            {
                                for (int i = 0; i < 3; i++) { sb.Insert(3 * i + 2, this.m_MACSeparator); }
                                this.Text = sb.ToString();
                                repCount = 0;
                            }
                            else if (this.CheckType == ValueCheckType.IP && sb.Length == changes[0].AddedLength)
                            {
                                string ip = "";
                                string[] ss = this.Text.Split(this.m_IPSeparator);
                                if (ss.Length == 4)
                                {
                                    foreach (string ipNumber in ss) { ip += ipNumber.PadLeft(3, this.m_placeHolder) + this.m_IPSeparator; }
                                    ip = ip.TrimEnd(this.m_IPSeparator);
                                    this.Text = ip;
                                    repCount = 0;
                                }
                            }
                            else if (this.CheckType == ValueCheckType.Time && sb.Length == changes[0].AddedLength)
                            {
                                string time = "";
                                string[] ss = this.Text.Split(this.m_TimeSeparator);
                                if (ss.Length == 3)
                                {
                                    foreach (string timeNumber in ss) { time += timeNumber.PadLeft(2, this.m_placeHolder) + this.m_TimeSeparator; }
                                    time = time.TrimEnd(this.m_TimeSeparator);
                                    this.Text = time;
                                    repCount = 0;
                                }
                            }
                            else if (changes[0].AddedLength == 1 && changes[0].RemovedLength == 0)
                            {
                                switch (this.CheckType)
                                {
                                    case ValueCheckType.IP:                                       
                                        {
                                            // If the next character is a placeholder, the typed
                                            // digit overwrites it and the caret moves past the
                                            // digit.
                                            if (index < this.Text.Length - 1 && this.Text[index + 1] == this.m_placeHolder)
                                            {
                                                this.Text = this.Text.Remove(index + 1, 1);
                                                this.Select(index + 1, 0);
                                            }
                                            else if (index > 0)
                                            {
                                                for (int i = index - 1; i >= 0; i--)
                                                {
                                                    // Reaching a separator ends the search with nothing
                                                    // removed; the over-long segment then fails Verify
                                                    // and the edit is undone.
                                                    if (this.Text[i] == m_IPSeparator)
                                                    {

                                                        break;
                                                    }
                                                    else if (this.Text[i] == m_placeHolder)
                                                    {
                                                        this.Text = this.Text.Remove(i, 1);
                                                        index--;
                                                        break;
                                                    }
                                                }
                                                // The caret goes back to the change offset, which
                                                // after the left shift is just after the typed
                                                // digit.
                                                this.Select(changes[0].Offset, 0);
                                            }
                                            break;
                                        }
                                    case ValueCheckType.Time:
                                        {
                                            // Same overwrite-or-shift rule as IP, applied to
                                            // two-digit time segments.
                                            if (index < this.Text.Length - 1 && this.Text[index + 1] == this.m_placeHolder)
                                            {
                                                this.Text = this.Text.Remove(index + 1, 1);
                                                this.Select(index + 1, 0);
                                            }
                                            else if (index > 0)
                                            {
                                                for (int i = index - 1; i >= 0; i--)
                                                {
                                                    if (this.Text[i] == m_TimeSeparator)
                                                    {
                                                        break;
                                                    }
                                                    else if (this.Text[i] == m_placeHolder)
                                                    {
                                                        this.Text = this.Text.Remove(i, 1);
                                                        index--;
                                                        break;
                                                    }
                                                }
                                                this.Select(changes[0].Offset, 0);
                                            }
                                            break;
                                        }
                                    case ValueCheckType.MAC:
                                        {
                                            // MAC and MachineCode look only at the placeholder
                                            // directly after or directly before the typed
                                            // character; there is no scan along the group.
                                            if (index < this.Text.Length - 1 && this.Text[index + 1] == this.m_placeHolder)
                                            {
                                                this.Text = this.Text.Remove(index + 1, 1);
                                                this.Select(index + 1, 0);
                                            }
                                            else if (index > 0 && this.Text[index - 1] == this.m_placeHolder)
                                            {
                                                this.Text = this.Text.Remove(index - 1, 1);
                                                this.Select(index, 0);
                                                index--;
                                            }
                                            break;
                                        }
                                    case ValueCheckType.MachineCode:
                                        {
                                            if (index < this.Text.Length - 1 && this.Text[index + 1] == this.m_placeHolder)
                                            {
                                                this.Text = this.Text.Remove(index + 1, 1);
                                                this.Select(index + 1, 0);
                                            }
                                            else if (index > 0 && this.Text[index - 1] == this.m_placeHolder)
                                            {
                                                this.Text = this.Text.Remove(index - 1, 1);
                                                this.Select(index, 0);
                                                index--;
                                            }
                                            break;
                                        }
                                }
                            }
                            // A change that leaves text outside the pattern is undone as a whole,
                            // using the text captured before the key.
                            if (!this.Verify(this.Text))
                            {
                                this.Text = this.m_oldText;

                                // For rejected insertions, a separator key is treated as "go to
                                // the next segment"; other keys show a tooltip about the allowed
                                // input.
                                if (changes[0].AddedLength > 0)
                                {
                                    switch (this.CheckType)
                                    {
                                        case ValueCheckType.IP:
                                            {
                                                // Typing '.' in an IP fails the pattern but moves
                                                // the caret to the end of the next segment. The
                                                // always-true condition and ignorePlaceHolder make
                                                // this jump unconditional. If the caret ends up at
                                                // 0, it goes to the end of the first segment
                                                // instead. Returning skips the Select(index) below,
                                                // but the finally block still runs.
                                                if (this.m_inputKey == Key.Decimal || this.m_inputKey == Key.OemPeriod)
                                                {
                                                    LocateCursor(new Func<int, int, bool>((arg1, arg2) => { return true; }), index, this.m_IPSeparator, true);
                                                    if (this.SelectionStart == 0) { this.Select(3, 0); }
                                                    return;
                                                }
                                                else
                                                {
                                                    // The message depends on IsSubNetMask and on whether
                                                    // the change offset lies at or before the first
                                                    // separator, i.e. in the first segment.
                                                    string ToolTipText = "";
                                                    if (!IsSubNetMask)
                                                    {
                                                        int separatorPos = this.Text.IndexOf(m_IPSeparator);
                                                        if (changes[0].Offset <= separatorPos)
                                                            ToolTipText = "此段的IP地址范围为:1-255";
                                                        else
                                                            ToolTipText = "此段的IP地址范围为:0-255";
                                                    }
                                                    else
                                                    {
                                                        ToolTipText = "此段的IP地址范围为:0-255";
                                                    }                                                    

                                                    ShowToolTip(ToolTipText);
                                                    // index++ puts the caret one past the change offset
                                                    // once the old text is back.
                                                    index++;
                                                }
                                                break;
                                            }
                                        case ValueCheckType.Time:
                                            {
                                                // Key.Oem1 is the ';'/':' key on a US layout. It
                                                // jumps to the end of the next time segment, or to
                                                // position 2 if the caret lands at 0.
                                                if (this.m_inputKey == Key.Oem1)
                                                {
                                                    LocateCursor(new Func<int, int, bool>((arg1, arg2) => { return true; }), index, this.m_TimeSeparator, true);
                                                    if (this.SelectionStart == 0) { this.Select(2, 0); }
                                                    return;
                                                }
                                                else
                                                {
                                                    string ToolTipText = "";
                                                    int separatorPos = this.Text.IndexOf(m_TimeSeparator);
                                                    // Changes in the first (hours) segment get one range
                                                    // message; changes in the minutes and seconds
                                                    // segments get another.
                                                    if (changes[0].Offset <= separatorPos)
                                                        ToolTipText = "此段的时间范围为:0-23";
                                                    else
                                                        ToolTipText = "此段的时间范围为:0-59";

                                                    ShowToolTip(ToolTipText);
                                                    index++;
                                                }
                                                break;
                                            }
                                        case ValueCheckType.MAC:
                                            // A minus key is not inserted; instead it selects the
                                            // contents of the next MAC group.
                                            if (this.m_inputKey == Key.Subtract || this.m_inputKey == Key.OemMinus)
                                            {
                                                SelectContentBetween(new Func<int, int, bool>((arg1, arg2) => { return true; }), index, this.m_MACSeparator, true);
                                                return;
                                            }
                                            else
                                            {
                                                ShowToolTip("MAC地址形式为:00.00.00.00.00.00");
                                            }
                                            break;
                                        case ValueCheckType.Numeric:
                                            // Only digit keys, on the main row or the keypad, show
                                            // the Numeric tooltip. It lists whichever of MinValue
                                            // and MaxValue is not -1, and nothing is shown when
                                            // both are -1.
                                            if ((this.m_inputKey >= Key.D0 && this.m_inputKey <= Key.D9) || (this.m_inputKey >= Key.NumPad0 && this.m_inputKey <= Key.NumPad9))
                                            {
                                                string toolTipText = "";
                                                if (MinValue != -1)
                                                {
                                                    toolTipText = string.Format("数值最小为:{0}", MinValue);
                                                }
                                                if (MaxValue != -1)
                                                {
                                                    toolTipText += string.Format("数值最大为:{0}", MaxValue);
                                                }
                                                if (toolTipText != "")
                                                {
                                                    ShowToolTip(toolTipText);
                                                }
                                            }
                                            break;
                                        case ValueCheckType.MachineCode:
                                            break;
                                    }
                                }
                                else
                                {
                                    // For rejected deletions, a Backspace that removed a separator
                                    // moves the caret one further left. Backspace at 4 in
                                    // "__1.___.___.___" removes the dot and fails Verify; the text
                                    // is restored and index drops from 4 to 3.
                                    switch (this.CheckType)
                                    {
                                        case ValueCheckType.IP:
                                            if (this.m_inputKey == Key.Back && changes[0].RemovedLength == 1)
                                            {
                                                if (m_oldText.Substring(changes[0].Offset, 1) == this.m_IPSeparator.ToString())
                                                {
                                                    index--;
                                                }
                                            }
                                            break;
                                        case ValueCheckType.Time:
                                            if (this.m_inputKey == Key.Back && changes[0].RemovedLength == 1)
                                            {
                                                if (m_oldText.Substring(changes[0].Offset, 1) == this.m_TimeSeparator.ToString())
                                                {
                                                    index--;
                                                }
                                            }
                                            break;
                                        case ValueCheckType.MAC:
                                            if (this.m_inputKey == Key.Back && changes[0].RemovedLength == 1)
                                            {
                                                if (m_oldText.Substring(changes[0].Offset, 1) == this.m_MACSeparator.ToString())
                                                {
                                                    index--;
                                                }
                                            }
                                            break;
                                    }
                                }
                                // The caret lands at whatever index the branches above produced.
                                this.Select(index, 0);
                            }
                            else
                            {
                                // An accepted single character may complete a segment, and then
                                // the caret advances.
                                if (changes[0].AddedLength == 1)
                                {
                                    switch (this.CheckType)
                                    {
                                        //移动光标到下一整数位
                                        case ValueCheckType.IP:
                                            // next - previous == 4 holds only for a
                                            // three-character IP segment, and LocateCursor also
                                            // requires that segment to hold no placeholder. With
                                            // "123.___.___.___" and index 2, the next dot is at 3
                                            // and the previous is -1. Since 3 - (-1) = 4, the
                                            // caret moves to 7, the end of the second segment.
                                            LocateCursor(new Func<int, int, bool>((arg1, arg2) => { return arg1 - arg2 == 4; }), index, this.m_IPSeparator);
                                            break;                                        
                                        case ValueCheckType.Time:
                                            LocateCursor(new Func<int, int, bool>((arg1, arg2) => { return arg1 - arg2 == 3; }), index, this.m_TimeSeparator);
                                            break;
                                        case ValueCheckType.MAC:
                                            // For MAC, a full two-character group causes the next
                                            // group to be selected, so typing replaces it.
                                            SelectContentBetween(new Func<int, int, bool>((arg1, arg2) => { return arg1 - arg2 == 3; }), index, this.m_MACSeparator);
                                            break;
                                    }                                  
                                }

                                // Net deletions shorten the mask, so repCount placeholders are
                                // reinserted to keep the fixed layout.
                                if (repCount > 0)
                                {
                                    switch (this.CheckType)
                                    {
                                        case ValueCheckType.IP:
                                            {
                                                int separatorIndex;
                                                if (this.m_inputKey != Key.Back && this.m_inputKey != Key.Delete)
                                                {
                                                    // For IP, placeholders go at the start of the
                                                    // segment, after the separator at or before offset -
                                                    // 1 (or at 0 if none), so the remaining digits stay
                                                    // right-aligned. Both branches do the same
                                                    // insertion. Backspace after the 2 in
                                                    // "__1.__2.___.___" leaves "__1.__.___.___". The
                                                    // separator is at 3, so inserting '_' at 4 restores
                                                    // "__1.___.___.___", and the caret goes to 7.
                                                    separatorIndex = FindPreviousIndex(this.Text, changes[0].Offset - 1, this.m_IPSeparator);
                                                    this.Text = this.Text.Insert(separatorIndex + 1, "".PadLeft(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                                }
                                                else
                                                {
                                                    separatorIndex = FindPreviousIndex(this.Text, changes[0].Offset - 1, this.m_IPSeparator);
                                                    this.Text = this.Text.Insert(separatorIndex + 1, "".PadLeft(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                                }
                                                if (this.m_inputKey == Key.Back)
                                                {
                                                    // On Backspace, if the segment after that separator
                                                    // was all placeholders in the old text, the caret
                                                    // moves onto the separator, so the next Backspace
                                                    // works in the previous segment. On Delete the caret
                                                    // goes back to index.
                                                    if (!(separatorIndex == -1 || !(m_oldText.Substring(separatorIndex + 1, 3) == "".PadLeft(3, this.m_placeHolder))))
                                                    {
                                                        this.Select(separatorIndex, 0);
                                                    }
                                                }
                                                else if (this.m_inputKey == Key.Delete) { this.Select(index, 0); }

                                                break;
                                            }
                                        case ValueCheckType.Time:
                                            {
                                                int separatorIndex;
                                                if (this.m_inputKey != Key.Back && this.m_inputKey != Key.Delete)
                                                {
                                                    // Time follows the IP rule with two-character
                                                    // segments.
                                                    separatorIndex = FindPreviousIndex(this.Text, changes[0].Offset - 1, this.m_TimeSeparator);
                                                    this.Text = this.Text.Insert(separatorIndex + 1, "".PadLeft(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                                }
                                                else
                                                {
                                                    separatorIndex = FindPreviousIndex(this.Text, changes[0].Offset - 1, this.m_TimeSeparator);
                                                    this.Text = this.Text.Insert(separatorIndex + 1, "".PadLeft(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset + changes[0].RemovedLength, 0);
                                                }
                                                if (this.m_inputKey == Key.Back)
                                                {
                                                    if (!(separatorIndex == -1 || !(m_oldText.Substring(separatorIndex + 1, 2) == "".PadLeft(2, this.m_placeHolder))))
                                                    {
                                                        this.Select(separatorIndex, 0);
                                                    }
                                                }
                                                else if (this.m_inputKey == Key.Delete) { this.Select(index, 0); }

                                                break;
                                            }
                                        case ValueCheckType.MAC:
                                            {
                                                // MAC reinserts placeholders right after the typed
                                                // character, or at the offset for Backspace and
                                                // Delete, without aligning to a group. Backspace
                                                // then moves the caret repCount places left of
                                                // index.
                                                if (this.m_inputKey != Key.Back && this.m_inputKey != Key.Delete)
                                                {
                                                    this.Text = this.Text.Insert(changes[0].Offset + 1, "".PadRight(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset + 1, 0);
                                                }
                                                else
                                                {                                                    
                                                    this.Text = this.Text.Insert(changes[0].Offset, "".PadRight(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset, 0);
                                                }

                                                if (this.m_inputKey == Key.Back) { this.Select(index - repCount, 0); }
                                                else if (this.m_inputKey == Key.Delete) { this.Select(index, 0); }

                                                break;
                                            }
                                        case ValueCheckType.MachineCode:
                                            {
                                                // MachineCode reinserts placeholders right after the
                                                // added text, so net deletions do not shorten the
                                                // code.
                                                if (this.m_inputKey != Key.Back && this.m_inputKey != Key.Delete)
                                                {
                                                    this.Text = this.Text.Insert(changes[0].Offset + changes[0].AddedLength, "".PadRight(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset + changes[0].AddedLength, 0);
                                                }
                                                else
                                                {                                                 
                                                    this.Text = this.Text.Insert(changes[0].Offset, "".PadRight(repCount, this.m_placeHolder));
                                                    this.Select(changes[0].Offset, 0);
                                                }
                                                   
                                                if (this.m_inputKey == Key.Back) { this.Select(index - repCount, 0); }
                                                else if (this.m_inputKey == Key.Delete) { this.Select(index, 0); }

                                                break;
                                            }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        this.m_doTextChangeEvent = true;
                        
                        string val = "";
                        if (this.CheckType != ValueCheckType.MachineCode)
                        {
                            val = this.Text.Replace(this.m_placeHolder.ToString(), "");
                        }
                        else 
                        {
                            val = this.Text.Replace(this.m_placeHolder.ToString(), " ");
                        }

                        // While focused, only m_tempValue changes, and Value waits for
                        // UpdateValue. When not focused, Value is set here.
                        // m_doValueChangedMonitor is false so the Value callback does not reformat
                        // Text.
                        if (this.Value != val)
                        {
                            this.m_doValueChangedMonitor = false;
                            m_tempValue = val;
                            if (!this.IsFocused)
                            {
                                this.Value = m_tempValue;                                
                            }
                            this.m_doValueChangedMonitor = true;
                        }
                    }
                }
            }
        }
        //提示框
        private void ShowToolTip(string toolTipText)
        {
            // Creates the tooltip later on the application dispatcher. RelativePoint with
            // VerticalOffset ActualHeight places it at the control's left edge, just below it. A
            // two-second DispatcherTimer then closes it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ToolTip toolTip = new ToolTip();
                toolTip.Content = toolTipText;
                toolTip.PlacementTarget = this;
                toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                ToolTip = toolTip; 
                toolTip.HorizontalOffset = 0;
                toolTip.VerticalOffset = ActualHeight;
                toolTip.IsOpen = true;
                toolTip.FontSize = 18;
                // When the tooltip becomes hidden, the control's ToolTip property is reset to
                // null.
                toolTip.IsVisibleChanged += (sender, e) =>
                    {
                        if (!toolTip.IsVisible)
                        {
                            this.ToolTip = null;
                        }
                    };
                this.ToolTipClosing += (sender, e) =>
                    {
                        this.ToolTip = null;
                    };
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
        //选择某两个间隔符之间的内容
        private void SelectContentBetween(Func<int, int, bool> condition, int startIndex, char chr, bool ignorePlaceHolder = false)
        {
            // Finds the separators around startIndex, searching inclusively in both directions. If
            // the current segment has no placeholder (or ignorePlaceHolder is set) and
            // condition(next, previous) holds, the whole following group is selected. For MAC
            // "AB.__.__.__.__.__" with startIndex 1: next is 2, previous is -1, and 2 - (-1) = 3,
            // so characters 3 to 4 are selected. Nothing happens when no separator lies at or
            // after startIndex.
            int indexOfPrevious = -1;
            int indexOfNext = -1;
            int selectStartPos = 0;
            int selectLength = 0;
            int indexOfPlaceHolder = 0;

            indexOfNext = this.FindNextIndex(this.Text, startIndex, chr);
            indexOfPrevious = this.FindPreviousIndex(this.Text, startIndex, chr);

            if (indexOfNext != -1)
            {
                // The placeholder search starts at the beginning of the current segment; a
                // placeholder found beyond the next separator does not count.
                indexOfPlaceHolder = this.Text.IndexOf(this.m_placeHolder, indexOfPrevious + 1);
                if (ignorePlaceHolder || indexOfPlaceHolder == -1 || indexOfPlaceHolder > indexOfNext)
                {
                    if (condition != null)
                    {
                        if (condition(indexOfNext, indexOfPrevious))
                        {
                            selectStartPos = indexOfNext + 1;
                            indexOfPrevious = indexOfNext;
                            indexOfNext = this.FindNextIndex(this.Text, indexOfNext + 1, chr);
                            // With no further separator, the following group is the last one, and
                            // its length runs from the last separator to the end of the text.
                            if (indexOfNext != -1)
                            {
                                if (indexOfPrevious != -1)
                                {
                                    selectLength = indexOfNext - indexOfPrevious - 1;
                                }
                            }
                            else { selectLength = this.Text.Length - 1 - this.Text.LastIndexOf(chr); }
                            this.Select(selectStartPos, selectLength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same search and checks as SelectContentBetween, but places the caret at the end
        /// of the following segment, just before its closing separator or at the end of the text.
        /// </summary>
        private void LocateCursor(Func<int, int, bool> condition, int startIndex, char chr, bool ignorePlaceHolder = false)
        {
            int indexOfPrevious = -1;
            int indexOfNext = -1;
            int cursorPos = 0;
            int indexOfPlaceHolder = 0;

            indexOfNext = this.FindNextIndex(this.Text, startIndex, chr);
            indexOfPrevious = this.FindPreviousIndex(this.Text, startIndex, chr);

            if (indexOfNext != -1)
            {
                indexOfPlaceHolder = this.Text.IndexOf(this.m_placeHolder, indexOfPrevious + 1);
                if (ignorePlaceHolder || indexOfPlaceHolder == -1 || indexOfPlaceHolder > indexOfNext)
                {
                    if (condition != null)
                    {
                        if (condition(indexOfNext, indexOfPrevious))
                        {
                            cursorPos = indexOfNext + 1;
                            indexOfPrevious = indexOfNext;
                            indexOfNext = this.FindNextIndex(this.Text, indexOfNext + 1, chr);
                            if (indexOfNext != -1) { cursorPos = indexOfNext; }
                            else { cursorPos = this.Text.Length; }
                            this.Select(cursorPos, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first position at or after startIndex that holds chr, or -1 if there is none
        /// or startIndex is out of range.
        /// </summary>
        private int FindNextIndex(string text, int startIndex, char chr)
        {
            int index = -1;
            int count = text.Length;
            if (startIndex >= 0 && startIndex < count)
            {
                for (int i = startIndex; i < count; i++)
                {
                    if (text[i] == chr)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the last position at or before startIndex that holds chr, or -1. An out-of-range
        /// startIndex, such as -1 from offset 0, also gives -1, so placeholders are then inserted
        /// at 0.
        /// </summary>
        private int FindPreviousIndex(string text, int startIndex, char chr)
        {
            int index = -1;
            int count = text.Length;
            if (startIndex >= 0 && startIndex < count)
            {
                for (int i = startIndex; i >= 0; i--)
                {
                    if (text[i] == chr)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Copies m_tempValue into Value when they differ, with m_doValueChangedMonitor false so
        /// the callback leaves Text as typed. A null m_tempValue skips this. For Double, a value
        /// that double.TryParse rejects, such as "-" or "", is first replaced by "0" in both Text
        /// and m_tempValue, with the caret at the end.
        /// </summary>
        private void UpdateValue()
        {
            if (this.Value != m_tempValue && this.m_tempValue != null)
            {
                this.m_doValueChangedMonitor = false;
                double tempValue;
                if (this.CheckType == ValueCheckType.Double && !double.TryParse(m_tempValue.ToString(), out tempValue))
                {
                    this.m_doTextChangeEvent = false;
                    this.m_tempValue = "0";
                    this.Text = this.m_tempValue;
                    this.SelectionStart = this.Text.Length;
                    this.SelectionLength = 0;
                    this.m_doTextChangeEvent = true;
                }
                this.Value = this.m_tempValue;
                this.m_isManualValueInited = true;
                this.m_doValueChangedMonitor = true;
            }
        }

        /// <summary>
        /// Losing focus commits the edited value.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.UpdateValue();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Enter commits the edited value without leaving the control.
            if (e.Key == Key.Return)
            {
                this.UpdateValue();
            }
        }

        /// <summary>
        /// On focus, sets a starting selection, queued on the dispatcher so it is applied after the
        /// current focus handling returns; empty text is left alone. IP puts the caret at 3, the
        /// end of the first segment, where OnTextChanged shifts digits in from the right. MAC
        /// selects the first group, MachineCode selects everything, and Time puts the caret at 2.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (Application.Current != null)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!string.IsNullOrEmpty(this.Text))
                    {
                        switch (this.CheckType)
                        {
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
                        }
                    }

                }));
            }
        }

        /// <summary>
        /// Converts the current content to an int and reports whether it is usable. value starts at
        /// -1, and IP and other types return false with that value.
        /// </summary>
        public bool GetMaskValue(out int value)
        {
            bool success = false;
            value = -1;
            switch (this.CheckType)
            {
                // MAC requires Text to split into exactly four hex groups, combined high byte
                // first: "C0.A8.01.05" gives 0xC0A80105, which is negative as an int. A group that
                // fails to parse is caught and leaves -1 and false.
                case ValueCheckType.MAC:
                    {
                        string[] macStr = Text.Split(this.m_MACSeparator);
                        if (macStr.Length == 4)
                        {
                            try
                            {
                                int numBase = 16;
                                int macValue = 0;
                                byte itemValue = 0;

                                itemValue = Convert.ToByte(macStr[0], numBase);
                                macValue = macValue | (itemValue << 24);
                                itemValue = Convert.ToByte(macStr[1], numBase);
                                macValue = macValue | (itemValue << 16);
                                itemValue = Convert.ToByte(macStr[2], numBase);
                                macValue = macValue | (itemValue << 8);
                                itemValue = Convert.ToByte(macStr[3], numBase);
                                macValue = macValue | itemValue;

                                value = macValue;
                                success = true;
                            }
                            catch (System.Exception)
                            {

                            }
                        }
                        break;
                    }
                // Numeric parses Value, not Text. value receives the number even when it is
                // outside MinValue/MaxValue, but success is false then; a bound of -1 is not
                // checked.
                case ValueCheckType.Numeric:
                    {
                        int ret = 0;
                        if (int.TryParse(this.Value, out ret))
                        {
                            value = ret;
                            if ((MinValue == -1 || MinValue <= ret) && (MaxValue == -1 || MaxValue >= ret))
                            {
                                success = true;
                            }
                        }
                        break;
                    }
                case ValueCheckType.IP:
                    {
                        break;
                    }
            }
            return success;
        }

        /// <summary>
        /// Reverses GetMaskValue for MAC and Numeric. Both write Value, so the Value callback then
        /// formats Text. MAC writes the int as eight lowercase hex digits in four dotted pairs, so
        /// 0x0A000001 gives "0a.00.00.01". Negative ints give their two's-complement digits. IP
        /// does nothing.
        /// </summary>
        public void SetMaskValue(int value)
        {
            switch (this.CheckType)
            {
                case ValueCheckType.MAC:
                    {
                        int numBase = 16;
                        string temp = Convert.ToString(value,numBase).PadLeft(8, '0');
                        var sb = new StringBuilder();
                        for (int i = 0; i < temp.Length; i+=2)
                        {
                            sb.Append(string.Format("{0}{1}", temp.Substring(i,2), this.m_MACSeparator));
                        }
                        this.Value = sb.ToString().TrimEnd(this.m_MACSeparator);
                        break;
                    }
                case ValueCheckType.Numeric:
                    {
                        this.Value = value.ToString();
                        break;
                    }
                case ValueCheckType.IP:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads Value as 16 bytes. Value must be exactly 32 characters, and each pair is parsed as
        /// hex. machineCode is always a new 16-byte array. When a pair fails Convert.ToByte, the
        /// result is false and the bytes from that pair on stay zero.
        /// </summary>
        public bool GetMachineCode(out byte[] machineCode)
        {
            const int MachineCodeLength = 16;
            bool success = false;
            machineCode = new byte[MachineCodeLength];
            if (this.Value != null && this.Value.Length == (MachineCodeLength * 2))
            {
                success = true;
                for (int i = 0; i < this.Value.Length; i+=2)
                {
                    try
                    {
                        machineCode[i/2] = Convert.ToByte(this.Value.Substring(i, 2), 16);
                    }
                    catch
                    {
                        success = false;
                        break;
                    }
                }
            }
            return success;
        }
    }
}
