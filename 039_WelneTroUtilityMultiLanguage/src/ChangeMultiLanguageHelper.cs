/*
 * Pushes translated strings into a WPF visual tree and stores or reads the chosen language key in
 * an XML config file. EnumVisual walks the tree depth-first. On each element it reads the attached
 * list written by MultiLanguageOld, finds each listed property by name through reflection, and
 * assigns the result of MultiLanguageHelper.GetMultiLanguage. SaveChangeMuliLanXml and
 * ReadMuliLanXml build the same path. Both use the first attribute of the root element's first
 * child as the language key, so the write and read sides must keep that layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Windows.Media;
using System.Xml;
using System.IO;

namespace WelneTro.Utility.MultiLanguage
{
    public class ChangeMultiLanguageHelper
    {
        
        /// <summary>
        /// Only descendants of myVisual are updated, never myVisual itself. Each child is handled
        /// first and then passed to a recursive call, so a whole window is covered by calling this
        /// once on the window.
        /// </summary>
        public static void EnumVisual(Visual myVisual)
        {
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual childVisual = VisualTreeHelper.GetChild(myVisual,i) as Visual;

                ComboBox cBox = childVisual as ComboBox;
                if (cBox != null)
                {
                    // Items of a ComboBox are reached through its Items collection rather than as
                    // visual children, so tags set on ComboBoxItem entries are applied here as
                    // well.
                    foreach(Object item in cBox.Items)
                    {
                        ComboBoxItem comboBoxItem = item as ComboBoxItem;
                        if(comboBoxItem != null)
                        {
                            // Each entry holds the root type, or DBNull, as Key; the property name
                            // as Value.Key; and the resource key as Value.Value. For example,
                            // (MainWindow type, ("Content", "BtnOk")) sets the item's Content to
                            // the text for "BtnOk" looked up with MainWindow.
                            List<KeyValuePair<Type, KeyValuePair<string, string>>> propertyLangueKeyList = comboBoxItem.GetValue(UiElementMulAttached.PropertyLangueKeyListProperty) as List<KeyValuePair<Type, KeyValuePair<string, string>>>;
                            if (propertyLangueKeyList != null)
                            {
                                foreach (KeyValuePair<Type, KeyValuePair<string, string>> keyvaluepair in propertyLangueKeyList)
                                {
                                    // The property is looked up by name on the runtime type. An
                                    // entry whose name has no public CLR property there is skipped
                                    // without error.
                                    PropertyInfo targetPropertyInfo = comboBoxItem.GetType().GetProperty(keyvaluepair.Value.Key);
                                    if (targetPropertyInfo != null)
                                    {
                                        // DBNull marks an entry recorded without a root object, so
                                        // the lookup is made without a type.
                                        if (keyvaluepair.Key != typeof(DBNull))
                                        {
                                            targetPropertyInfo.SetValue(comboBoxItem, MultiLanguageHelper.GetMultiLanguage(keyvaluepair.Value.Value, keyvaluepair.Key), null);
                                        }
                                        else
                                        {
                                            targetPropertyInfo.SetValue(comboBoxItem, MultiLanguageHelper.GetMultiLanguage(keyvaluepair.Value.Value), null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Holds the tag list to apply. For a column header it is taken from its
                // DataGridColumn; otherwise it comes from the element itself.
                object propertyLangueKeyListObj = null;

                DataGridColumn targetObject = null;
                DataGridColumnHeader dataGridColumnHeader = childVisual as DataGridColumnHeader;
                if (dataGridColumnHeader != null)//向ColumnHeader传递标记，实际上多语言标记时对Column应用的样式中写的，但样式中无法透过标记到Column
                {
                    // When the header has a column, targetObject stays set for the rest of this
                    // iteration, so every matching property is written to the column rather than
                    // to the header.
                    targetObject = dataGridColumnHeader.Column;
                    if (targetObject != null)
                    {
                        propertyLangueKeyListObj = targetObject.GetValue(UiElementMulAttached.PropertyLangueKeyListProperty);
                    }
                }

                // Falls back to the element's own list when it is not a header, the header has no
                // column, or the column has no list.
                if (propertyLangueKeyListObj == null)
                {
                    propertyLangueKeyListObj = childVisual.GetValue(UiElementMulAttached.PropertyLangueKeyListProperty);
                }
                //遍历所有控件
                if (propertyLangueKeyListObj != null)
                {
                    //遍历所有被附加了多语言资源信息的属性
                    List<KeyValuePair<Type, KeyValuePair<string, string>>> propertyLangueKeyList = propertyLangueKeyListObj as List<KeyValuePair<Type, KeyValuePair<string, string>>>;
                    if (propertyLangueKeyList != null)
                    {
                        foreach (KeyValuePair<Type, KeyValuePair<string, string>> keyvaluepair in propertyLangueKeyList)  
                        {
                            PropertyInfo targetPropertyInfo;
                            // Reflection must run on the same object that receives SetValue, so
                            // the type comes from the column when one was chosen.
                            if(targetObject != null)
                            {
                                targetPropertyInfo = targetObject.GetType().GetProperty(keyvaluepair.Value.Key);
                            }
                            else
                            {
                                targetPropertyInfo = childVisual.GetType().GetProperty(keyvaluepair.Value.Key);
                            }
                     
                            if (targetPropertyInfo != null)
                            {
                                // Same rule as for combo items: a real root type scopes the
                                // lookup, and DBNull means a lookup without a type.
                                if (keyvaluepair.Key != typeof(DBNull))
                                {
                                    if(targetObject != null)
                                    {
                                        targetPropertyInfo.SetValue(targetObject, MultiLanguageHelper.GetMultiLanguage(keyvaluepair.Value.Value, keyvaluepair.Key), null);
                                    }
                                    else
                                    {
                                        targetPropertyInfo.SetValue(childVisual, MultiLanguageHelper.GetMultiLanguage(keyvaluepair.Value.Value, keyvaluepair.Key), null);
                                    }
                                }
                                else
                                {
                                    if(targetObject != null)
                                    {
                                        targetPropertyInfo.SetValue(targetObject, MultiLanguageHelper.GetMultiLanguage(keyvaluepair.Value.Value), null);
                                    }
                                    else
                                    {
                                        targetPropertyInfo.SetValue(childVisual, MultiLanguageHelper.GetMultiLanguage(keyvaluepair.Value.Value), null);
                                    }
                                }
                            }
                        }
                    }
                }

                //递归遍历可视化树，并处理各元素属性
                EnumVisual(childVisual);
            }

        }

        /// <summary>
        /// Writes the chosen language key into the first attribute of the root's first child in
        /// Language\LanguageConfig.xml under the application main folder.
        /// </summary>
        public static void SaveChangeMuliLanXml(string laugueKey)
        {
            // A null XmlResolver stops the document from resolving external resources such as DTDs
            // while loading.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            var xmlConfigFilePath = Path.Combine(PathService.Current.ApplicationMainFolder, "Language", "LanguageConfig.xml");
            if (File.Exists(xmlConfigFilePath))
            {
                xmldoc.Load(xmlConfigFilePath);
            }

            XmlElement docElement = xmldoc.DocumentElement;
            // The node is chosen by position, not by name. In <Root><Lang Name="en"/></Root>, the
            // Name attribute of Lang is the one overwritten.
            XmlNode multiLanguageNode = docElement.FirstChild;
            if (multiLanguageNode != null)
            {
                if (multiLanguageNode.Attributes.Count > 0)
                {
                    // The attribute is also chosen by position, so attribute order in the file
                    // decides which value holds the key.
                    XmlAttribute nameAttribute = multiLanguageNode.Attributes[0];
                    if (nameAttribute != null)
                    {
                        nameAttribute.Value = laugueKey;
                    }
                }
            }

            // The whole document is written back to the same path, so other content in the file is
            // kept as loaded.
            xmldoc.Save(xmlConfigFilePath);
        }

        /// <summary>
        /// Returns string.Empty when the file is missing, when the root has no child, or when that
        /// child has no attributes. Otherwise it returns the value SaveChangeMuliLanXml writes.
        /// </summary>
        public static string ReadMuliLanXml()
        {
            string laugueKeyXml = string.Empty;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            var xmlConfigFilePath = Path.Combine(PathService.Current.ApplicationMainFolder, "Language", "LanguageConfig.xml");
            if (File.Exists(xmlConfigFilePath))
            {
                xmldoc.Load(xmlConfigFilePath);

                XmlElement docElement = xmldoc.DocumentElement;
                XmlNode multiLanguageNode = docElement.FirstChild;

                if (multiLanguageNode != null)
                {
                    if (multiLanguageNode.Attributes.Count > 0)
                    {
                        XmlAttribute nameAttribute = multiLanguageNode.Attributes[0];
                        laugueKeyXml = nameAttribute.Value;
                    }
                }
            }

            return laugueKeyXml;
        }
    }
}
