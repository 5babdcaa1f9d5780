/*
 * Reads one property value for one named element from a per-language, per-root-type XML file. The
 * path is chosen by language and type name; then an Element is matched by its Name attribute and a
 * Setter by its PropertyName attribute, and the Setter's Value attribute is returned. A blank
 * argument, a missing file, no match, or a load or parse error all give string.Empty.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
namespace WelneTro.Utility.MultiLanguage
{
    public class PropertyExtendConfigHelper
    {
        public static string GetPropertyValueString(string languageName, string rootTypeFullName, string elementName, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(languageName) || 
                string.IsNullOrWhiteSpace(rootTypeFullName) || 
                string.IsNullOrWhiteSpace(elementName) || 
                string.IsNullOrWhiteSpace(propertyName))
            {
                return string.Empty;
            }

            // For example, language "en" and type "App.MainWindow" give
            // BaseDirectory\Config\MultilingualeProperty\en\App.MainWindow.xml.
            string strFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                    "Config\\MultilingualeProperty",
                                                    languageName,
                                                    rootTypeFullName + ".xml");

            if (File.Exists(strFilePath))
            {
                try
                {
                    XmlDocument m_xndoc = new XmlDocument();
                    m_xndoc.XmlResolver = null;
                    m_xndoc.Load(strFilePath);
                    // The XPath is relative to the document, so the root element must be named
                    // Config. The first Element whose Name matches wins.
                    XmlNode element = FindNodeByAttribute(m_xndoc.SelectNodes("Config/Element"), "Name", elementName);
                    if (element != null)
                    {
                        XmlNode setter = FindNodeByAttribute(element.SelectNodes("Setter"), "PropertyName", propertyName);
                        if (setter != null)
                        {
                            // A matching Setter without a Value attribute yields an empty string
                            // rather than null.
                            string strValue = setter.Attributes["Value"] == null ? string.Empty : setter.Attributes["Value"].Value;
                            return strValue;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Errors are only written to the console, and the method then falls through to
                    // return string.Empty.
                    Console.WriteLine("===> 多语言扩展属性配置出错：" + ex.Message);
                    // 读取xml文件失败
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first node whose attribute equals attributeValue with an exact,
        /// case-sensitive comparison. Nodes without attributes are skipped, and a null list or no
        /// match gives null.
        /// </summary>
        private static XmlNode FindNodeByAttribute(XmlNodeList nodes, string attributeName, string attributeValue)
        {
            if (nodes == null)
            {
                return null;
            }
            foreach (XmlNode node in nodes)
            {
                XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[attributeName];
                if (attribute != null && attribute.Value == attributeValue)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
