using System;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言路径服务，语言文件存放于程序主目录下的 Language 目录
    /// </summary>
    public class PathService
    {
        private static PathService s_current;
        private readonly string m_applicationMainFolder;

        /// <summary>
        /// 注册多语言的程序主目录
        /// </summary>
        /// <param name="applicationMainFolder">程序主目录</param>
        public PathService(string applicationMainFolder)
        {
            m_applicationMainFolder = applicationMainFolder;
            s_current = this;
        }

        /// <summary>
        /// 最后注册的路径服务，未注册时指向程序所在目录
        /// </summary>
        public static PathService Current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new PathService(AppDomain.CurrentDomain.BaseDirectory);
                }
                return s_current;
            }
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
