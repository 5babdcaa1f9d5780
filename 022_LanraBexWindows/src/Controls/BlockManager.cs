using System;
using System.Collections.Generic;
using System.Globalization;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// 时间文本中的一个块（年、月、日、时、分、秒等），Index/Length 为它在显示文本中的位置
    /// </summary>
    internal class Block
    {
        /// <summary>
        /// 格式串中的片段，如 "yyyy"、"MM"、"HH"
        /// </summary>
        internal string Pattern { get; private set; }

        /// <summary>
        /// 在显示文本中的起始位置
        /// </summary>
        internal int Index { get; set; }

        /// <summary>
        /// 在显示文本中的长度
        /// </summary>
        internal int Length { get; set; }

        internal Block(string pattern)
        {
            Pattern = pattern;
        }

        /// <summary>
        /// 块的时间单位字符（y M d H h m s t f）
        /// </summary>
        internal char Unit
        {
            get { return Pattern[0]; }
        }

        /// <summary>
        /// 可以用数字键输入的块
        /// </summary>
        internal bool IsNumeric
        {
            get
            {
                switch (Unit)
                {
                    case 'y':
                    case 'H':
                    case 'h':
                    case 'm':
                    case 's':
                    case 'f':
                        return true;
                    case 'M':
                    case 'd':
                        return Pattern.Length <= 2;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// 数字键输入的最多位数
        /// </summary>
        internal int MaxDigits
        {
            get
            {
                switch (Unit)
                {
                    case 'y':
                        return 4;
                    case 'f':
                        return Pattern.Length;
                    default:
                        return 2;
                }
            }
        }
    }

    /// <summary>
    /// 时间控件的块管理类：把格式串分成块，显示时间文本，按块选中、增减和用数字键输入
    /// </summary>
    internal class BlockManager
    {
        private const string c_units = "yMdHhmstf";

        private TimePickerExtender m_picker;
        private string m_format;
        private List<Block> m_blocks = new List<Block>();
        private string m_typedDigits = "";

        /// <summary>
        /// 当前选中的块
        /// </summary>
        internal Block m_selectedBlock;

        public BlockManager(TimePickerExtender picker, string format)
        {
            m_picker = picker;
            m_format = format;
            Parse();
            m_selectedBlock = m_blocks.Count > 0 ? m_blocks[0] : null;
            Render();
        }

        /// <summary>
        /// 格式串按相同的时间单位字符分块，其余字符（含引号和 \ 转义的）为分隔文字
        /// </summary>
        private void Parse()
        {
            int i = 0;
            while (i < m_format.Length)
            {
                char c = m_format[i];
                if (c == '\'' || c == '"')
                {
                    int end = m_format.IndexOf(c, i + 1);
                    i = end < 0 ? m_format.Length : end + 1;
                    continue;
                }
                if (c == '\\')
                {
                    i += 2;
                    continue;
                }
                if (c_units.IndexOf(c) >= 0)
                {
                    int start = i;
                    while (i < m_format.Length && m_format[i] == c)
                    {
                        i++;
                    }
                    m_blocks.Add(new Block(m_format.Substring(start, i - start)));
                    continue;
                }
                i++;
            }
        }

        /// <summary>
        /// 按格式显示当前时间，并算出每块在文本中的位置
        /// </summary>
        public void Render()
        {
            if (m_picker.m_textBox == null)
            {
                return;
            }
            DateTime value = m_picker.InternalValue;
            CultureInfo culture = CultureInfo.CurrentCulture;
            string text = "";
            int blockIndex = 0;
            int i = 0;
            while (i < m_format.Length)
            {
                char c = m_format[i];
                if (c == '\'' || c == '"')
                {
                    int end = m_format.IndexOf(c, i + 1);
                    if (end < 0)
                    {
                        end = m_format.Length;
                    }
                    text += m_format.Substring(i + 1, end - i - 1);
                    i = end + 1;
                    continue;
                }
                if (c == '\\')
                {
                    if (i + 1 < m_format.Length)
                    {
                        text += m_format[i + 1];
                    }
                    i += 2;
                    continue;
                }
                if (c_units.IndexOf(c) >= 0 && blockIndex < m_blocks.Count)
                {
                    Block block = m_blocks[blockIndex++];
                    // 单字符格式需要 % 前缀，否则会被当作标准格式
                    string part = value.ToString(block.Pattern.Length == 1 ? "%" + block.Pattern : block.Pattern, culture);
                    block.Index = text.Length;
                    block.Length = part.Length;
                    text += part;
                    i += block.Pattern.Length;
                    continue;
                }
                text += c;
                i++;
            }
            m_picker.m_textBox.Text = text;
            Select(m_selectedBlock);
        }

        /// <summary>
        /// 选中光标所在的块
        /// </summary>
        public void ReSelect()
        {
            if (m_picker.m_textBox == null || m_blocks.Count == 0)
            {
                return;
            }
            int caret = m_picker.m_textBox.SelectionStart;
            Block found = m_blocks[m_blocks.Count - 1];
            foreach (Block block in m_blocks)
            {
                if (caret <= block.Index + block.Length)
                {
                    found = block;
                    break;
                }
            }
            if (found != m_selectedBlock)
            {
                m_typedDigits = "";
            }
            Select(found);
        }

        /// <summary>
        /// 选中左边的块
        /// </summary>
        public void Left()
        {
            Move(-1);
        }

        /// <summary>
        /// 选中右边的块
        /// </summary>
        public void Right()
        {
            Move(1);
        }

        private void Move(int step)
        {
            if (m_blocks.Count == 0)
            {
                return;
            }
            int index = m_blocks.IndexOf(m_selectedBlock) + step;
            if (index < 0)
            {
                index = 0;
            }
            if (index >= m_blocks.Count)
            {
                index = m_blocks.Count - 1;
            }
            m_typedDigits = "";
            Select(m_blocks[index]);
        }

        /// <summary>
        /// 选中块的时间加上 value 个单位；upDown 为 true 时（上下键、滚轮）结束正在进行的数字输入
        /// </summary>
        public void Change(int value, bool upDown)
        {
            if (m_selectedBlock == null)
            {
                return;
            }
            if (upDown)
            {
                m_typedDigits = "";
            }
            DateTime dt = m_picker.InternalValue;
            try
            {
                switch (m_selectedBlock.Unit)
                {
                    case 'y': dt = dt.AddYears(value); break;
                    case 'M': dt = dt.AddMonths(value); break;
                    case 'd': dt = dt.AddDays(value); break;
                    case 'H':
                    case 'h': dt = dt.AddHours(value); break;
                    case 'm': dt = dt.AddMinutes(value); break;
                    case 's': dt = dt.AddSeconds(value); break;
                    case 't': dt = dt.AddHours(12 * value); break;
                    case 'f': dt = dt.AddMilliseconds(value * Math.Pow(10, 3 - Math.Min(3, m_selectedBlock.Pattern.Length))); break;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return;
            }
            m_picker.EditingDateTime = dt;
            Render();
        }

        /// <summary>
        /// 数字键输入：在选中块中依次键入的数字组成新值，位数满了就移到下一块
        /// </summary>
        public void ChangeValue(int digit)
        {
            if (m_selectedBlock == null || !m_selectedBlock.IsNumeric)
            {
                return;
            }
            string typed = m_typedDigits + digit.ToString();
            DateTime? dt = SetUnit(m_picker.InternalValue, m_selectedBlock, int.Parse(typed), typed.Length);
            if (dt == null)
            {
                // 与已键入的数字组不成有效值时，从这个数字重新开始
                typed = digit.ToString();
                dt = SetUnit(m_picker.InternalValue, m_selectedBlock, digit, 1);
            }
            m_typedDigits = typed;
            if (dt != null)
            {
                m_picker.EditingDateTime = dt.Value;
            }
            Render();
            if (m_typedDigits.Length >= m_selectedBlock.MaxDigits)
            {
                Right();
            }
        }

        /// <summary>
        /// 把时间的某一单位改为 number，无效时返回 null
        /// </summary>
        private static DateTime? SetUnit(DateTime dt, Block block, int number, int digits)
        {
            int year = dt.Year, month = dt.Month, day = dt.Day, hour = dt.Hour, minute = dt.Minute, second = dt.Second, ms = dt.Millisecond;
            switch (block.Unit)
            {
                case 'y':
                    if (digits < 4)
                    {
                        // 未输满四位时保留原来的高位，如原为 2023 时键入 5 得 2025
                        int scale = (int)Math.Pow(10, digits);
                        number = year / scale * scale + number;
                    }
                    year = number;
                    break;
                case 'M': month = number; break;
                case 'd': day = number; break;
                case 'H': hour = number; break;
                case 'h':
                    if (number < 1 || number > 12)
                    {
                        return null;
                    }
                    hour = (hour >= 12 ? 12 : 0) + number % 12;
                    break;
                case 'm': minute = number; break;
                case 's': second = number; break;
                case 'f': ms = (int)(number * Math.Pow(10, 3 - Math.Min(3, digits))); break;
            }
            if (year < 1 || year > 9999 || month < 1 || month > 12 || hour > 23 || minute > 59 || second > 59 || ms > 999)
            {
                return null;
            }
            if (day < 1 || day > DateTime.DaysInMonth(year, month))
            {
                return null;
            }
            return new DateTime(year, month, day, hour, minute, second, ms, dt.Kind);
        }

        private void Select(Block block)
        {
            m_selectedBlock = block;
            if (block != null && m_picker.m_textBox != null && m_picker.m_textBox.IsFocused)
            {
                m_picker.m_textBox.Select(block.Index, block.Length);
            }
        }
    }
}
