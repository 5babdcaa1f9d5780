/*
 * Gives callers one static entry point to the lazily created shared PathService instance.
 */
using System.IO;

namespace WelneTro.Services
{    
    public static class UiServices
    {
        /// <summary>
        /// 路径服务
        /// </summary>
        public static PathService Path
        {
            get
            {
                return PathService.SingleInstance;
            }
        }
   }
}
