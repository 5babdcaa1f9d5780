using System;

namespace WelneTro
{
    /// <summary>
    /// 枚举值映射: 给枚举成员标注对应的编码与显示文字
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumMapAttribute : Attribute
    {
        /// <summary>
        /// 映射的编码值
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// 显示文字
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 只给出显示文字时, 编码值与显示文字相同
        /// </summary>
        /// <param name="text">显示文字</param>
        public EnumMapAttribute(string text)
            : this(text, text)
        {
        }

        /// <param name="value">编码值</param>
        /// <param name="text">显示文字</param>
        public EnumMapAttribute(string value, string text)
        {
            this.Value = value;
            this.Text = text;
        }
    }
}
