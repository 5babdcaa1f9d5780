using System;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言路径服务，语言文件存放于程序主目录下的 Language 目录
    /// </summary>
    public class PathService
    {
        private readonly string m_applicationMainFolder;

        /// <summary>
        /// 注册多语言的程序主目录
        /// </summary>
        /// <param name="applicationMainFolder">程序主目录</param>
        public PathService(string applicationMainFolder)
        {
            m_applicationMainFolder = applicationMainFolder;
            Services.Path = this;
        }

        /// <summary>
        /// 程序主目录
        /// </summary>
        public string ApplicationMainFolder
        {
            get { return m_applicationMainFolder; }
        }
    }
}
