using System.IO;
using System.Xml.Linq;

namespace WelneTro.DataSerialization
{
    /// <summary>
    /// Xml配置文件帮助类
    /// </summary>
    public class XmlConfigHelper
    {
        /// <summary>
        /// 配置文件的根节点; 文件不存在时为新建的空根节点
        /// </summary>
        public XElement Root { get; private set; }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="configFileName">配置文件路径</param>
        /// <param name="rootName">根节点名称</param>
        public XmlConfigHelper(string configFileName, string rootName)
        {
            XDocument document = null;
            if (File.Exists(configFileName))
            {
                document = XDocument.Load(configFileName);
            }

            if (document == null || document.Root == null)
            {
                document = new XDocument(new XElement(rootName));
            }

            this.Root = document.Root;
        }
    }
}
