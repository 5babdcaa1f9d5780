/*
 * Resolves an object, type or key to an XML help file in a "HelpItem" folder under
 * UiServices.Path.HelpPath and passes that file's path to the ShowHelpAction delegate. Calls
 * narrow from object to type to key string. When no file exists for the key, no help is shown; the
 * folder and a stub XML file are created instead. The shared instance comes from Help, and
 * ShowHelpAction must be assigned before any help can be displayed.
 */
using System;
using System.Xml.Linq;
using System.IO;


namespace WelneTro.Services
{    
    /// <summary>
    /// 帮助委托
    /// </summary>
    /// <param name="helpFileName">帮助文件路径</param>
    public delegate void ShowHelpActionHanlder(string helpFileName);

    /// <summary>
    /// 帮助服务
    /// </summary>
    public class HelpService
    {
        /// <summary>
        /// 本类的单例实例
        /// </summary>
        private static HelpService s_helpService;

        /// <summary>
        /// 显示帮助的触发委托
        /// </summary>
        private ShowHelpActionHanlder m_showHelpAction;

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private HelpService()
        {
        }

        /// <summary>
        /// 显示帮助的触发委托
        /// </summary>
        public ShowHelpActionHanlder ShowHelpAction
        {
            set { m_showHelpAction = value; }
            get { return m_showHelpAction; }
        }

        /// <summary>
        /// 获取单例
        /// </summary>
        public static HelpService Help
        {
            get
            {
                // The instance is created on first access and the same object is returned
                // afterwards, so a delegate set through one caller is seen by all.
                if (s_helpService == null)
                {
                    s_helpService = new HelpService();
                }
                return s_helpService;
            }
        }

        /// <summary>
        /// 判断和创建对应的帮助文件
        /// </summary>
        /// <param name="helpFileName"></param>
        /// <returns></returns>
        public bool CreateHelpItem(string helpFileName)
        {
            bool bIsCreateOk = false;
            // Returns false without touching the disk for a null or empty name or for a file that
            // already exists, so an existing help file is never overwritten.
            if (!string.IsNullOrEmpty(helpFileName) && !(File.Exists(helpFileName)))
            {                
                try
                {
                    // FileShare.Read lets other readers open the file while the stub is written.
                    using (FileStream fs = new FileStream(helpFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        // The stub holds only a declaration and an empty Root element whose
                        // HelpTitle attribute is "", ready for the help text to be filled in.
                        XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
                        XElement xRoot = new XElement("Root");
                        xRoot.SetAttributeValue("HelpTitle", "");
                        xDoc.Add(xRoot);

                        xDoc.Save(fs);
                        bIsCreateOk = true;
                    }
                }
                catch (System.Exception ex)
                {
                    // On failure the error goes to TestHelper.OutputErrorMsg and the method
                    // returns false.
                    TestHelper.OutputErrorMsg(string.Format("创建帮助文件失败,原因:{0}", ex.Message), true);
                }
            }
            return bIsCreateOk;
        }

        /// <summary>
        /// 显示帮助
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="extendKey"></param>
        public void ShowHelp(object obj, string extendKey="")
        {
            if (obj != null)
            {
                ShowHelp(obj.GetType(), extendKey);
            }
        }
        
        /// <summary>
        /// 显示帮助
        /// </summary>
        /// <param name="type"></param>
        /// <param name="extendKey"></param>
        public void ShowHelp(Type type, string extendKey="")
        {
            if (type != null)
            {
                // The key is the full type name plus an optional suffix; for example, type
                // WelneTro.Services.HelpService with extendKey "Edit" gives
                // "WelneTro.Services.HelpService.Edit".
                ShowHelp(string.Format("{0}{1}", type.ToString(), (string.IsNullOrEmpty(extendKey)?"":"."+extendKey)));
            }
        }

        /// <summary>
        /// 显示帮助
        /// </summary>
        /// <param name="uniqueKey">唯一标识</param>
        public void ShowHelp(string uniqueKey)
        {
            // If HelpPath is still "" because no workstation was configured, this gives the
            // relative folder "HelpItem".
            string helpPath = Path.Combine(UiServices.Path.HelpPath, "HelpItem");
            if (!string.IsNullOrEmpty(uniqueKey))
            {
                string helpFileName = Path.Combine(helpPath, uniqueKey + ".xml");

                // 如果找到指定的帮助文件则使用清理过的路径
                if (File.Exists(helpFileName))
                {
                    // 调用主控件的显示帮助界面委托
                    if (ShowHelpAction != null)
                    {
                        ShowHelpAction(helpFileName);
                    }
                }
                else
                {
                    if (!Directory.Exists(helpPath))
                    {
                        Directory.CreateDirectory(helpPath);
                    }

                    // The return value is ignored, and the new stub is not shown on this call; a
                    // later call with the same key finds the file and invokes the delegate.
                    CreateHelpItem(helpFileName);
                }
            }
        }
    }
}
