/*
 * Holds the save-file dialog's view mode, scale width and height, and last-used path, and keeps
 * them in SaveFileDialogSetting.xml under the config path. The constructor sets defaults, and then
 * Init reads the file over them. When no file exists, the defaults are written out at once.
 * SaveSetting rebuilds the whole document from the current values, so callers change the
 * properties and then call it to keep them.
 */
using System;
using System.IO;
using System.Xml.Linq;
using WelneTro.Services;
using System.Xml;

namespace LanraBex.Windows.SystemDialogControl
{
    /// <summary>
    /// 保存文件信息
    /// </summary>
    public class SaveFileDialogSetting
    {
        /// <summary>
        /// Holds the bare file name until the constructor joins it onto the config path.
        /// </summary>
        private string m_saveFileDialogSettingFileName = "SaveFileDialogSetting.xml";

        private string m_historyPath = string.Empty;
        
        public SaveFileDialogSetting()
        {
            View = FileInfoView.Detail;
            // A width and height of -1 stay in place when the file supplies none, and they are
            // saved as they are.
            ScaleWidth = -1;
            ScaleHeight = -1;

            m_saveFileDialogSettingFileName = Path.Combine(UiServices.Path.ConfigPath, m_saveFileDialogSettingFileName);

            Init();
        }
      
        /// <summary>
        /// 查看方式
        /// </summary> 
        public FileInfoView View { get; set; }
        /// <summary>
        /// 宽度
        /// </summary>
        public int ScaleWidth { get; set; }
        /// <summary>
        /// 高度
        /// </summary>
        public int ScaleHeight { get; set; }
        /// <summary>
        ///记录打开文件的路径
        /// </summary>
        public string HistoryPath
        {
            get { return m_historyPath;}
            set { m_historyPath = value;}
        }
        #region 方法
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            XDocument xDocment = new XDocument();
            //没有文件 则生成默认
            if (!File.Exists(m_saveFileDialogSettingFileName))
            {
                SaveSetting();
                return;
            }
            else
            {
                //xml文件不能更新，需要更改属性
                try
                {
                    // Clearing attributes such as read-only lets the file be opened for reading
                    // and writing below. Any exception while reading, including malformed XML, is
                    // swallowed by the catch, and values read before it are kept.
                    File.SetAttributes(m_saveFileDialogSettingFileName, FileAttributes.Normal);

                    using (FileStream fs = new FileStream(m_saveFileDialogSettingFileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        // With DTD processing prohibited and no resolver set, the file cannot pull
                        // in external entities.
                        readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                        readerSettings.XmlResolver = null;
                        using (XmlReader reader = XmlReader.Create(fs, readerSettings))
                        {
                            xDocment = XDocument.Load(reader);
                        }
                        XElement root = xDocment.Root;
                        if (root!=null)
                        {
                            XElement xEle = root.Element("View");
                            if (xEle != null)
                            {
                                XAttribute xAttr = xEle.Attribute("form");
                                int v;
                                // Each value is applied only when its attribute exists and parses
                                // as an integer, so a missing or bad value leaves the default in
                                // place. The view is stored as the enum's integer value.
                                if (xAttr != null && Int32.TryParse(xAttr.Value, out v))
                                {
                                    View = (FileInfoView)v;
                                }
                            }
                            XElement scaleEle = root.Element("Scale");
                            if (scaleEle != null)
                            {
                                XAttribute scaleAttr = scaleEle.Attribute("width");
                                int v;
                                if (scaleAttr != null && Int32.TryParse(scaleAttr.Value, out v))
                                {
                                    ScaleWidth = v;
                                }
                                scaleAttr = scaleEle.Attribute("height");
                                if (scaleAttr != null && Int32.TryParse(scaleAttr.Value, out v))
                                {
                                    ScaleHeight = v;
                                }
                            }
                            #region MyProperty
                             XElement hpathEle = root.Element("HistoryPath");
                             if (hpathEle != null)
                             {
                                 HistoryPath = hpathEle.Attribute("value").Value;
                             }
                            #endregion
                        }
                    }             
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void SaveSetting()
        {
            // Any failure while saving is swallowed, so callers get no signal that the file was
            // not written.
            try
            {
                XDocument xDocument = new XDocument();
                // The document has a Setting root with View (form), Scale (width, height) and
                // HistoryPath (value) elements, the same names Init reads.
                xDocument.Declaration = new XDeclaration("1.0", "utf-8", "yes");

                XElement rootEle = new XElement("Setting");
                xDocument.Add(rootEle);
                XElement xEle = new XElement("View");
                xEle.SetAttributeValue("form", (int)View);
                rootEle.Add(xEle);

                XElement scaleEle = new XElement("Scale");
                scaleEle.SetAttributeValue("width", ScaleWidth);
                scaleEle.SetAttributeValue("height", ScaleHeight);
                rootEle.Add(scaleEle);
                #region MyProperty

                XElement hpathEle = new XElement("HistoryPath");
                hpathEle.SetAttributeValue("value", HistoryPath);
                rootEle.Add(hpathEle);

                #endregion

                if (File.Exists(m_saveFileDialogSettingFileName))
                {
                    // Open file for reading and writing
                    using (FileStream text = new FileStream (m_saveFileDialogSettingFileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        // Truncating before the write keeps the tail of a longer old file from
                        // being left after the new content.
                        text.SetLength(0);
                        xDocument.Save(text);
                    }
                }
                else
                {
                    // When the file is missing, Save creates it at the full path.
                    xDocument.Save(m_saveFileDialogSettingFileName);
                }
              
            }
            catch
            {
            }
        }

        #endregion
    }
}
