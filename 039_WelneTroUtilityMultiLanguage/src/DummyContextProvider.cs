using System.Collections.Generic;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言上下文：记录使用了多语言标记的界面类型
    /// </summary>
    public class DummyContextProvider
    {
        /// <summary>
        /// 访问 ClassUri 时使用的锁
        /// </summary>
        public static readonly object s_classUriLock = new object();

        /// <summary>
        /// 使用了多语言标记的界面类型全名
        /// </summary>
        public static HashSet<string> ClassUri;
    }
}
