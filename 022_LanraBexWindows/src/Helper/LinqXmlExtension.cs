using System.Xml.Linq;

namespace WelneTro.Common
{
    /// <summary>
    /// Linq to XML 辅助方法（菜单配置解析用）
    /// </summary>
    public static class LinqXmlExtension
    {
        /// <summary>
        /// 取属性值，属性不存在时返回空字符串
        /// </summary>
        public static string GetValueText(XAttribute attribute)
        {
            return attribute == null ? string.Empty : attribute.Value;
        }
    }
}
