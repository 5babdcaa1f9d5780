/*
 * Attribute that supplies display text for enums, fields and properties; EnumHelper shows its Text
 * in place of the member name.
 */
using System;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 描述特性
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Property| AttributeTargets.Field)]
    public class DescribeAttribute : Attribute
    {
        /// <summary>
        /// 描述文本
        /// </summary>
        public string Text
        {
            get;
            set;
        }
    }
}
