/*
 * Holds serial-port settings (port name, baud rate, data bits, parity, stop bits and an
 * automatic-CRC flag) and raises PropertyChanged on every property assignment so that bound views
 * can follow the values. The constructor first assigns defaults and then lets ReadConfig overlay
 * any values found in SerialConfig.xml next to the executable. WriteConfig writes the current
 * values back to that same file. Both methods read the file through LoadDocument, and both swallow
 * every exception, so a missing or malformed file leaves earlier values in place and a failed save
 * goes unreported.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.IO.Ports;
using System.ComponentModel;

namespace SerialAssistant
{
    // 基础数据
    public class DConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, written only through the properties so that each change raises a
        /// notification.
        /// </summary>
        private string m_PortName;
        private int m_BaudRate;
        private int m_DataBits;
        private Parity m_Parity;
        private StopBits m_StopBits;

        private bool m_IsAutoCRC;

        /// <summary>
        /// 端口号
        /// </summary>
        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; OnPropertyChanged("PortName"); }
        }
        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate
        {
            get { return m_BaudRate; }
            set { m_BaudRate = value; OnPropertyChanged("BaudRate"); }
        }
        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBits
        {
            get { return m_DataBits; }
            set { m_DataBits = value; OnPropertyChanged("DataBits"); }
        }
        /// <summary>
        /// 校验位
        /// </summary>
        public Parity Parity
        {
            get { return m_Parity; }
            set { m_Parity = value; OnPropertyChanged("Parity"); }
        }
        /// <summary>
        /// 停止位
        /// </summary>
        public StopBits StopBits
        {
            get { return m_StopBits; }
            set { m_StopBits = value; OnPropertyChanged("StopBits"); }
        }

        /// <summary>
        /// 自动CRC校验
        /// </summary>
        public bool IsAutoCRC
        {
            get { return m_IsAutoCRC; }
            set { m_IsAutoCRC = value; OnPropertyChanged("IsAutoCRC"); }
        }

        /// <summary>
        /// Defaults come first so that any element that is missing or unparsable in the file keeps
        /// its default. No handler can be attached yet, so these assignments notify nobody.
        /// </summary>
        public DConfig()
        {
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            IsAutoCRC = false;

            ReadConfig();
        }

        /// <summary>
        /// The reader skips any DOCTYPE declaration and has no resolver, so parsing never fetches
        /// external resources.
        /// </summary>
        private static XDocument LoadDocument(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                return XDocument.Load(reader);
            }
        }

        private void ReadConfig()
        {
            // The file is found beside the application's base directory, not the current working
            // directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SerialConfig.xml");
            // If an exception is thrown partway through, the values applied before it remain and
            // the rest keep their defaults.
            try
            {
                if (File.Exists(path))
                {
                    XDocument xDoc = null;
                    xDoc = LoadDocument(path);

                    if (xDoc != null)
                    {
                        XElement x = xDoc.Root;
                        if (x != null)
                        {
                            XElement x2 = x.Element("PortName");
                            if (x2 != null)
                            {
                                PortName = x2.Value;
                            }

                            // One variable serves every integer parse. Each property is set only
                            // when its TryParse succeeds, so BaudRate "abc" leaves 9600 in place.
                            int result;
                            XElement x3 = x.Element("BaudRate");
                            if (x3 != null && int.TryParse(x3.Value, out result))
                            {
                                BaudRate = result;
                            }

                            XElement x4 = x.Element("DataBits");
                            if (x4 != null && int.TryParse(x4.Value, out result))
                            {
                                DataBits = result;
                            }

                            XElement x5 = x.Element("Parity");
                            if (x5 != null && int.TryParse(x5.Value, out result))
                            {
                                // Parity is stored as the enum's integer, and the cast accepts any
                                // number; for example, "2" gives Parity.Even.
                                Parity = (Parity)result;
                            }

                            XElement x6 = x.Element("StopBits");
                            if (x6 != null && int.TryParse(x6.Value, out result))
                            {
                                StopBits = (StopBits)result;
                            }

                            bool b;
                            XElement x7 = x.Element("IsAutoCRC");
                            // bool.TryParse ignores case, so it reads back the "True" or "False"
                            // that WriteConfig produces with bool.ToString.
                            if (x7 != null && bool.TryParse(x7.Value, out b))
                            {
                                IsAutoCRC = b;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void WriteConfig()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SerialConfig.xml");
            try
            {
                XDocument xDoc = null;
                // An existing file is reloaded so that its root element name is kept; otherwise
                // the root is created as "Config".
                if (File.Exists(path))
                {
                    xDoc = LoadDocument(path);
                }
                else
                {
                    xDoc = new XDocument();
                }
                if (xDoc != null)
                {
                    XElement x = xDoc.Root;
                    if (x == null)
                    {
                        x = new XElement("Config");
                        xDoc.Add(x);
                    }
                    // Clearing the root's child nodes before appending the six elements stops
                    // repeated saves from piling up duplicates. Attributes on the root are kept.
                    x.RemoveNodes();

                    if (x != null)
                    {
                        XElement x2 = new XElement("PortName");
                        x2.Value = PortName;
                        x.Add(x2);

                        XElement x3 = new XElement("BaudRate");
                        x3.Value = BaudRate.ToString();
                        x.Add(x3);

                        XElement x4 = new XElement("DataBits");
                        x4.Value = DataBits.ToString();
                        x.Add(x4);

                        XElement x5 = new XElement("Parity");
                        // Enums are written as integers so that ReadConfig's int parse and cast
                        // round-trip them; for example, StopBits.Two is saved as "2".
                        x5.Value = ((int)(Parity)).ToString();
                        x.Add(x5);

                        XElement x6 = new XElement("StopBits");
                        x6.Value = ((int)(StopBits)).ToString();
                        x.Add(x6);

                        XElement x7 = new XElement("IsAutoCRC");
                        x7.Value = IsAutoCRC.ToString();
                        x.Add(x7);
                    }

                    if (File.Exists(path))
                    {
                        // Resetting the attributes first stops a read-only flag from making
                        // File.Delete throw.
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                    }
                    // Only the root element is saved, and it replaces the deleted file.
                    x.Save(path);
                }
            }
            catch
            {
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers before raising the event. The name passed in must match the
        /// property name exactly for bindings to refresh.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
