using System;
using System.ComponentModel;
using System.Windows;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言服务入口
    /// 也可用 using static WelneTro.Utility.MultiLanguage.Services 直接使用 Language、Text。
    /// 程序主目录见 PathService.Current（不放在这里，免得 using static 时与 System.IO.Path 冲突）。
    /// </summary>
    public static class Services
    {
        private static readonly LanguageService s_language = new LanguageService();
        private static readonly TextService s_text = new TextService();

        /// <summary>
        /// 语言服务
        /// </summary>
        public static LanguageService Language
        {
            get { return s_language; }
        }

        /// <summary>
        /// 文本服务
        /// </summary>
        public static TextService Text
        {
            get { return s_text; }
        }

        /// <summary>
        /// 获取枚举值的当前语言文本
        /// </summary>
        public static string GetText(Enum value)
        {
            return Text.GetText(value);
        }

        /// <summary>
        /// 是否处于设计器中
        /// </summary>
        public static bool InDesignMode
        {
            get
            {
                return (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue;
            }
        }
    }

    /// <summary>
    /// 文本服务
    /// </summary>
    public class TextService
    {
        /// <summary>
        /// 按关键字获取文本
        /// </summary>
        public string GetText(string key)
        {
            return MultiLanguageHelper.GetMultiLanguage(key);
        }

        /// <summary>
        /// 按关键字获取文本，先查找所属对象类型的文本
        /// </summary>
        public string GetText(string key, object owner)
        {
            return MultiLanguageHelper.GetMultiLanguage(key, owner);
        }

        /// <summary>
        /// 获取枚举值的文本，关键字为 "枚举类型名.枚举值名"，没有文本时返回枚举值名
        /// </summary>
        public string GetText(Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string key = value.GetType().Name + "." + value.ToString();
            string text = MultiLanguageHelper.GetMultiLanguage(key);
            if (text == key)
            {
                return value.ToString();
            }
            return text;
        }
    }
}
