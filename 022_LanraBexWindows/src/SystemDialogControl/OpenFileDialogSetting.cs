/*
 * Keeps the open-file dialog's view mode, compression flag, scaling flag and size, and last used
 * folder, persisted as an XML file in the configuration folder. The constructor sets defaults,
 * then Init reads the file, or creates it from those defaults when it does not exist. SaveSetting
 * writes the current property values back. Each element is looked up by name and is optional, so a
 * missing or unparsable value leaves its default in place. File errors in either direction are
 * swallowed.
 */
using System;
using System.Xml.Linq;
using System.IO;

using WelneTro.Services;

namespace LanraBex.Windows.SystemDialogControl
{
    public class OpenFileDialogSetting
    {
        string m_openFileDialogSettingFileName = "OpenFileDialogSetting.xml";

        string m_historyPath = string.Empty;

        public OpenFileDialogSetting()
        {
            View = FileInfoView.Detail;
            IsCompress = true;
            // Width and height start at -1 and keep that value unless the file's Scale element
            // supplies numbers.
            ScaleWidth = -1;
            ScaleHeight = -1;
            IsScalable = true;

            // The bare file name is replaced by its full path here, and this must happen before
            // Init, which reads and writes through this field.
            m_openFileDialogSettingFileName = Path.Combine(UiServices.Path.ConfigPath, m_openFileDialogSettingFileName);
            Init();
        }

        public FileInfoView View
        { get; set; }

        
        public int ScaleWidth
        { get; set; }

        public int  ScaleHeight
        { get; set; }

        public bool IsCompress
        { get; set; }

        public bool IsScalable
        { get; set; }

        public string HistoryPath
        {
            get
            {
                return m_historyPath;
            }
            set
            {
                m_historyPath = value;
            }
        }

        void Init()
        {
            XDocument xDoc = new XDocument();
            if (!File.Exists(m_openFileDialogSettingFileName))
            {
                // A first run writes a file holding the defaults just set in the constructor.
                SaveSetting();
                return;
            }

            try
            {
                // Clearing attributes such as read-only lets the read-write open below succeed.
                File.SetAttributes(m_openFileDialogSettingFileName, FileAttributes.Normal);
                using (var file = new System.IO.FileStream(m_openFileDialogSettingFileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite))
                {
                    xDoc = XDocument.Load(file);
                    XElement root = xDoc.Root;
                    if (root != null)
                    {
                        XElement xFormEle = root.Element("View");
                        if (xFormEle != null)
                        {
                            XAttribute attr = xFormEle.Attribute("form");
                            int iValue;
                            if (attr != null && int.TryParse(attr.Value, out iValue))
                            {
                                // The stored integer is cast straight to the enum, matching how
                                // SaveSetting writes it with (int)View.
                                View = (FileInfoView)iValue;
                            }
                        }

                        XElement xCpEle = root.Element("Compress");
                        if (xCpEle != null)
                        {
                            XAttribute attr = xCpEle.Attribute("value");
                            int iValue;
                            if (attr != null && int.TryParse(attr.Value, out iValue))
                            {
                                // Any non-zero number counts as true, so "2" reads as true and "0"
                                // as false; text that is not a number keeps the default of true.
                                IsCompress = (iValue != 0) ? true : false;
                            }
                        }

                        XElement xSalEle = root.Element("Scale");
                        if (xSalEle != null)
                        {
                            XAttribute attr = xSalEle.Attribute("apply");
                            int iValue;
                            if (attr != null && int.TryParse(attr.Value, out iValue))
                            {
                                IsScalable = (iValue != 0) ? true : false;
                            }
                            attr = xSalEle.Attribute("width");
                            if (attr != null && int.TryParse(attr.Value, out iValue))
                            {
                                ScaleWidth = iValue;
                            }
                            attr = xSalEle.Attribute("height");
                            if (attr != null && int.TryParse(attr.Value, out iValue))
                            {
                                ScaleHeight = iValue;
                            }
                        }

                        XElement xHisEle = root.Element("HistoryPath");
                        if (xHisEle != null)
                        {
                            // An exception here or anywhere above is caught below, leaving the
                            // values read so far and defaults for the rest.
                            HistoryPath = xHisEle.Attribute("value").Value;
                        }
                    }
                }
            }
            catch (Exception)
            {
                
                // ignored
            }
        }

        public  void SaveSetting()
        {
            try
            {
                XElement xEle;
                XDocument xDoc = new XDocument();
                // The element and attribute names written here must match the ones Init looks for;
                // their order does not matter to Init.
                xDoc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement xRootEle = new XElement("Setting");
                xDoc.Add(xRootEle);

                xEle = new XElement("View");
                xEle.SetAttributeValue("form", (int)View);

                xRootEle.Add(xEle);

                xEle = new XElement("Compress");
                xEle.SetAttributeValue("value", IsCompress ?  1 : 0);
                xRootEle.Add(xEle);

                xEle = new XElement("Scale");
                xEle.SetAttributeValue("apply", IsScalable ?  1 : 0);
                xEle.SetAttributeValue("width", ScaleWidth);
                xEle.SetAttributeValue("height", ScaleHeight);
                xRootEle.Add(xEle);

                xEle = new XElement("HistoryPath");
                xEle.SetAttributeValue("value", HistoryPath);
                xRootEle.Add(xEle);

                if (File.Exists(m_openFileDialogSettingFileName))
                {
                    using (var file = new System.IO.FileStream(m_openFileDialogSettingFileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite))
                    {
                        // Truncating before saving keeps trailing bytes of a longer old file from
                        // remaining after a shorter document, for example an old 400-byte file
                        // rewritten with 300 bytes.
                        file.SetLength(0);
                        xDoc.Save(file);
                    }
                }
                else
                {
                    // With no file yet, saving by path creates it.
                    xDoc.Save(m_openFileDialogSettingFileName);

                }
                

            }
            catch
            {
                // ignored
            }
        }

    }
}
