namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 语言变更监听者接口
    /// </summary>
    public interface IEventListener
    {
        /// <summary>
        /// 语言发生变化时由 MultiLanguageProvider 调用
        /// </summary>
        void InformCultureChanged();
    }
}
