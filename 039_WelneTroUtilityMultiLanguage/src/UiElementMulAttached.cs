/*
 * Registers the attached property PropertyLangueKeyList, which stores on any dependency object a
 * list of (root type, (property name, resource key)) entries. MultiLanguageOld reads it, appends
 * to it and stores it back; ChangeMultiLanguageHelper.EnumVisual reads it to reapply translations.
 * The default value is null, so an element that was never tagged has no list.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 附加属性依赖类
    /// </summary>
    public class UiElementMulAttached : FrameworkElement
    {
        /// <summary>
        /// 定义附加属性
        /// </summary>
        public static readonly DependencyProperty PropertyLangueKeyListProperty =
            DependencyProperty.RegisterAttached("PropertyLangueKeyList",
                typeof(List<KeyValuePair<Type, 
                                            KeyValuePair<string,string>>>),
                typeof(UiElementMulAttached), new UIPropertyMetadata(null));

        /// <summary>
        /// 读取附加属性信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<KeyValuePair<Type, KeyValuePair<string, string>>> GetPropertyLangueKeyList(DependencyObject obj)
        {
            // Returns null for an object that was never tagged; callers create the list in that
            // case.
            return (List<KeyValuePair<Type, KeyValuePair<string, string>>>)obj.GetValue(PropertyLangueKeyListProperty);
        }
        /// <summary>
        /// 设置附加属性信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetPropertyLangueKeyList(DependencyObject obj, List<KeyValuePair<Type, KeyValuePair<string, string>>> value)
        {
            // Stores the given list as the property value, replacing any list already on obj.
            obj.SetValue(PropertyLangueKeyListProperty, value);
        }
    }
}
