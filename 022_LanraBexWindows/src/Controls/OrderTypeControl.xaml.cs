/*
 * Keeps one sort-direction choice (OrderSelectedIndex) for a list of column names, and stores that
 * choice in a per-workstation cache XML file named after ParentContainerClassName. On Loaded it
 * reads the cached choice back, then hooks the enclosing BaseReportWindow. When that window's
 * search finishes, the control gives the window the column/direction pairs and writes the cache
 * file again. When that same window saves a report template, the control replaces the template's
 * OrderType elements with the current pairs. Hooking the window depends on Loaded running once the
 * control has a BaseReportWindow ancestor in the visual tree, and reading depends on
 * ParentContainerClassName already being set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using WelneTro.Services;
using System.IO;
using WelneTro.Utility.MultiLanguage;
using System.Xml.XPath;
using System.Windows.Threading;
using System.Xml.Serialization;
namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// OrderTypeControl.xaml 的交互逻辑
    /// </summary>
    public partial class OrderTypeControl : UserControl
    {
        #region 依赖属性
        /// <summary>
        /// 父级的容器类型名称
        /// </summary>
        public static readonly DependencyProperty ParentContainerClassNameProperty = DependencyProperty.Register("ParentContainerClassName", typeof(string), typeof(OrderTypeControl), new UIPropertyMetadata(""));
        /// <summary>
        /// Used as the cache file name; while it is empty, ReadOperateOrderType returns at once.
        /// </summary>
        public string ParentContainerClassName { get { return (string)GetValue(ParentContainerClassNameProperty); } set { SetValue(ParentContainerClassNameProperty, value); } }

        /// <summary>
        /// 排序选项
        /// </summary>
        public static readonly DependencyProperty OrderSelectedIndexProperty =
          DependencyProperty.Register("OrderSelectedIndex", typeof(int),
          typeof(OrderTypeControl), new UIPropertyMetadata(0));
        /// <summary>
        /// 排序选项
        /// </summary>
        public int OrderSelectedIndex
        {
            // The int is written as-is to the cache file, and ListOrderTypes turns it into a bool:
            // 0 becomes false and any other value becomes true.
            get { return (int)GetValue(OrderSelectedIndexProperty); }
            set { SetValue(OrderSelectedIndexProperty, value); }
        }

        /// <summary>
        /// 几个排序列
        /// </summary>
        public static readonly DependencyProperty OrderColumnsProperty =
          DependencyProperty.Register("OrderColumns", typeof(List<string>),
          typeof(OrderTypeControl), new UIPropertyMetadata(null));
        /// <summary>
        /// 几个排序列
        /// </summary>
        public List<string> OrderColumns
        {
            // With the default null, ListOrderTypes is null, so a template save leaves the
            // template file unchanged.
            get { return (List<string>)GetValue(OrderColumnsProperty); }
            set { SetValue(OrderColumnsProperty, value); }
        }

        public static readonly DependencyProperty ControlWidthProperty =
          DependencyProperty.Register("ControlWidth", typeof(int),
          typeof(OrderTypeControl), new UIPropertyMetadata(80));
        public int ControlWidth
        {
            get { return (int)GetValue(ControlWidthProperty); }
            set { SetValue(ControlWidthProperty, value); }
        }

        /// <summary>
        /// The default text is fetched once, when the static field is initialized, and is shared by
        /// every instance that does not set its own.
        /// </summary>
        public static readonly DependencyProperty SortColumnTipsProperty =
          DependencyProperty.Register("SortColumnTips", typeof(string),
          typeof(OrderTypeControl), new UIPropertyMetadata(MultiLanguageHelper.GetMultiLanguage("Common.SortByTime")));
        public string SortColumnTips
        {
            get { return (string)GetValue(SortColumnTipsProperty); }
            set { SetValue(SortColumnTipsProperty, value); }
        }

        /// <summary>
        /// Builds a new list on every get and pairs every column with the same direction flag. For
        /// example, columns {"A","B"} with OrderSelectedIndex 1 give (A,true),(B,true), and with
        /// index 0 they give (A,false),(B,false).
        /// </summary>
        public List<KeyValuePair<string, bool>> ListOrderTypes
        {
            get
            {
                if (OrderColumns == null) { return null; }
                List<KeyValuePair<string, bool>> kvlist = new List<KeyValuePair<string, bool>>();
                foreach (string str in OrderColumns)
                {
                    KeyValuePair<string, bool> kv = new KeyValuePair<string, bool>(str, Convert.ToBoolean(OrderSelectedIndex));
                    kvlist.Add(kv);
                }
                return kvlist;

            }

        }
        #endregion

        #region 构造

        public OrderTypeControl()
        {
            InitializeComponent();

            // This subscribes to a static event, so the event keeps the control alive until the
            // Unloaded handler detaches it. Every control instance gets each template-save
            // notification, and the handler skips those sent by another window.
            BaseReportWindow.ReportTemplateSaveComplete += new EventHandler<ReportDataSaveEventArgs>(BaseReportWindow_ReportTemplateSaveComplete);
            this.Loaded += new RoutedEventHandler(OrderTypeControl_Loaded);
            this.Unloaded += new RoutedEventHandler(OrderTypeControl_Unloaded);
        }

        void OrderTypeControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The template-save handler detaches here and is attached again by Loaded.
            BaseReportWindow.ReportTemplateSaveComplete -= new EventHandler<ReportDataSaveEventArgs>(BaseReportWindow_ReportTemplateSaveComplete);
        }
        void OrderTypeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The cached index is restored before any handler is attached, so a search that
            // finishes later publishes the restored value.
            ReadOperateOrderType();
            // Removing before adding keeps the handler attached only once when Loaded fires again;
            // removing a handler that is not attached does nothing.
            BaseReportWindow.ReportTemplateSaveComplete -= new EventHandler<ReportDataSaveEventArgs>(BaseReportWindow_ReportTemplateSaveComplete);
            BaseReportWindow.ReportTemplateSaveComplete += new EventHandler<ReportDataSaveEventArgs>(BaseReportWindow_ReportTemplateSaveComplete);
            // If no BaseReportWindow ancestor is found, search-finished notifications are not
            // wired up and the cache is not saved on searches.
            BaseReportWindow rw = GetParentWindow(this);
            if (rw != null)
            {
                rw.ReportSearcheFinished -= new EventHandler<EventArgs>(baseReportWindow_ReportSearcheFinished);
                rw.ReportSearcheFinished += new EventHandler<EventArgs>(baseReportWindow_ReportSearcheFinished);
            }
        }

        /// <summary>
        /// Hands the window the current column/direction pairs and then saves the direction to the
        /// cache file.
        /// </summary>
        void baseReportWindow_ReportSearcheFinished(object sender, EventArgs e)
        {
            (sender as BaseReportWindow).ReportSearchOrderTypeList = this.ListOrderTypes;
            SaveOperateOrderType();
        }
        #endregion

        #region 在BtnSave中进行保存模板之后，保存查询条件中排序类型
        /// <summary>
        /// 报表模板保存完成后，将排序类型写入模板文件
        /// </summary>
        private void BaseReportWindow_ReportTemplateSaveComplete(object sender, ReportDataSaveEventArgs e)
        {
            // The event is static, so saves from other report windows are ignored here by
            // comparing the sender with this control's own ancestor window.
            if (sender != GetParentWindow(this)) { return; }
            string filePath = e.FilePath;
            // If the template file does not exist, nothing is written.
            if (System.IO.File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                XmlElement rootElement = doc.DocumentElement;
                // With no columns, the file is left untouched and is not saved again.
                if (ListOrderTypes != null)
                {
                    // Old OrderType elements are removed first so that repeated saves do not pile
                    // up duplicates. The loop runs backwards because the returned node list is
                    // live and shrinks as nodes are removed.
                    if (rootElement.GetElementsByTagName("OrderType").Count > 0)
                    {
                        XmlNodeList xList = rootElement.GetElementsByTagName("OrderType");
                        for (int i = xList.Count - 1; i > -1; i--)
                        {
                            rootElement.RemoveChild(xList[i]);
                        }
                    }

                    foreach (KeyValuePair<string, bool> kv in ListOrderTypes)
                    {
                        XmlElement orderType = doc.CreateElement("OrderType");
                        XmlAttribute attrOrderName = doc.CreateAttribute("OrderName");
                        attrOrderName.Value = kv.Key;
                        orderType.Attributes.Append(attrOrderName);

                        XmlAttribute attrOrderIndex = doc.CreateAttribute("OrderIndex");
                        // The bool is stored as "1" for true or "0" for false.
                        attrOrderIndex.Value = Convert.ToInt32(kv.Value).ToString();
                        orderType.Attributes.Append(attrOrderIndex);

                        rootElement.AppendChild(orderType);
                    }
                    doc.Save(filePath);
                }
            }
        }
        #endregion

        #region 内部方法
        private BaseReportWindow GetParentWindow(Visual myVisual)
        {
            // The search starts at the parent rather than at the control itself. It climbs until
            // it finds a BaseReportWindow, or returns null at the top of the tree.
            Visual parent = (Visual)VisualTreeHelper.GetParent(myVisual);
            while (parent != null && !(parent is BaseReportWindow))
            {
                parent = (Visual)VisualTreeHelper.GetParent(parent);
            }
            return parent as BaseReportWindow;
        }
        #endregion

        #region IO
        public void SaveOperateOrderType()
        {
            // The path is CachePath\WorkStationName\Report\Order\, created on first use.
            string savePath = string.Format("{0}\\{1}\\Report\\Order\\", UiServices.Path.CachePath, UiServices.Path.WorkStationName);

            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string fileName = savePath + "\\" + ParentContainerClassName + ".xml";

            XDocument xDoc = new XDocument();
            xDoc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
            XElement rootElement = new XElement("Config");
            xDoc.Add(rootElement);

            // The element text is the raw integer index; ReadOperateOrderType reads it back as the
            // first child of Config.
            XElement Order = new XElement("IsAscOrdering", OrderSelectedIndex);
            rootElement.Add(Order);

            if (File.Exists(fileName))
            {
                // FileMode.Open needs an existing file, which is why the Exists check comes first.
                // Setting the length to 0 empties the old content before the new document is
                // saved.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    fileStream.SetLength(0);
                }
            }
            xDoc.Save(fileName);
        }

        private void ReadOperateOrderType()
        {
            if (string.IsNullOrEmpty(ParentContainerClassName)) { return; }
            string fileName = string.Format("{0}\\{1}\\Report\\Order\\{2}.xml", WelneTro.Services.UiServices.Path.CachePath, WelneTro.Services.UiServices.Path.WorkStationName, ParentContainerClassName);

            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlElement rootElement = doc.DocumentElement;
                if (rootElement != null)
                {
                    // Only the first child of the root is read, which matches the layout
                    // SaveOperateOrderType writes. Text that is not an integer makes
                    // Convert.ToInt32 throw.
                    XmlNode xn = rootElement.FirstChild;
                    if (xn != null)
                    {
                        this.OrderSelectedIndex = Convert.ToInt32(xn.InnerText);
                    }
                }
            }
        }
        #endregion
    }
}
