using System;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言文本获取
    /// </summary>
    public static class MultiLanguageHelper
    {
        /// <summary>
        /// 按关键字获取当前语言的文本，找不到时返回关键字本身
        /// </summary>
        public static string GetMultiLanguage(string key)
        {
            return MultiLanguageProvider.Instance.GetValue(key, null);
        }

        /// <summary>
        /// 按关键字获取当前语言的文本，先查找所属对象类型的文本
        /// </summary>
        public static string GetMultiLanguage(string key, object owner)
        {
            if (owner == null)
            {
                return GetMultiLanguage(key);
            }
            return GetMultiLanguage(key, owner.GetType());
        }

        /// <summary>
        /// 按关键字获取当前语言的文本，先查找指定类型的文本
        /// </summary>
        public static string GetMultiLanguage(string key, Type type)
        {
            return MultiLanguageProvider.Instance.GetValue(key, type == null ? null : type.ToString());
        }
    }
}
