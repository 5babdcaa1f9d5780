using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using LanraBex.Windows.Dialog;
using WelneTro;
using WelneTro.Reporting;
using WelneTro.Utility.MultiLanguage;
using System.Drawing;
using System.Linq;
using WelneTro.Services;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Xml;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Chart;
using Stimulsoft.Report;
using System.Windows.Media.TextFormatting;
using Stimulsoft.Base.Drawing;


namespace LanraBex.Windows
{
    public class BaseReportViewer : BasePopupDialog
    {
        #region Publick

        /// <summary>
        /// 表格模板文件名
        /// </summary>
        private string reportModelFileName;
        public string ReportModelFileName
        {
            get
            {
                return reportModelFileName;
            }
            set
            {
                // The stored value is the full path under the application's Reports folder, so the
                // getter never returns the bare name that was assigned. The path is pushed to the
                // control at once, so it must be set before the dialog loads.
                reportModelFileName = UiServices.Path.AppPath + @"Reports\" + value;
                m_reportControl.ReportTempltePath = reportModelFileName;
            }
        }

        /// <summary>
        /// 报表标题名称
        /// </summary>
        private string reportTitleName;
        public string ReportTitleName
        {
            get
            {
                return reportTitleName;
            }
            set
            {
                reportTitleName = value;
                m_reportControl.ReportTitleName = value;
            }
        }

        public DataSet ReportDataSource
        {
            get;
            set;
        }

        public string FilterDateColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// 标识当前显示的数据是否进行用户的个性化设置
        /// </summary>
        public bool ShouldRaiseCustomizingEvent
        {
            get;
            set;
        }

        public bool ShouldRaiseDoubleClickEvent
        {
            get;
            set;
        }

        /// <summary>
        /// 是否动态创建列
        /// </summary>
        public bool IsDynamicCreateColumns { get; set; }

        public bool IsDynamicCreateColumnsMulti { get; set; }

        /// <summary>
        /// 可排序的列
        /// </summary>
        public List<String> SortColumnsList { get; set; }

        public List<List<String>> MultiSortColumnsList { get; set; }

        /// <summary>
        /// 不动态创建的列字符串
        /// </summary>
        public string NotDynamiCreateColumnsStrs { get; set; }

        /// <summary>
        /// 封顶列列名字符串，该变量表示这些列不需要创建到报表中
        /// </summary>
        public string BloomedColumnStrToNotCreateColumn { get; set; }

        private bool m_isShowToolTip=true;
        /// <summary>
        /// 标识是否显示ToolTip
        /// </summary>
        public bool IsShowToolTip
        {
            get { return m_isShowToolTip; }
            set { m_isShowToolTip = value; }
        }

        #endregion

        #region 对外开放的事件

        public event EventHandler<ReportDataRenderingEventArgs> ReportDataCellRendering;
        public event EventHandler<EventArgs> ReportMouseDoubleClick;


        public event EventHandler<ContextMenuEventArgs> ReportContextMenuOpening;
        public event EventHandler<ContextMenuEventArgs> ReportViewContextMenuOpening;

        #endregion

        #region 构造

        public BaseReportViewer()
        {
            Init();
            this.Loaded += new RoutedEventHandler(BaseReportWindow_Loaded);
        }

        #endregion

        #region 事件相应

        void BaseReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes before running, so InitData runs only on the first load
            // even if the dialog is loaded again.
            this.Loaded -= BaseReportWindow_Loaded;
            InitData();
        }

        #endregion

        #region 界面初始化

        private Grid m_gridInfo;
        private ReportingControl m_reportControl;

        private void Init()
        {
            m_gridInfo = new Grid();
            this.AddChild(m_gridInfo);

            m_reportControl = new ReportingControl();
            m_reportControl.ReportException += m_reportControl_ReportException;
            m_gridInfo.Children.Add(m_reportControl);

        }

        void m_reportControl_ReportException(object sender, WelneTro.Reporting.ExceptionEventArgs e)
        {
            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportViewer.ExceptionInfo", this) + e.ExceptionInfo.Message.ToString(), MultiLanguageHelper.GetMultiLanguage("BaseReportViewer.SystemTip", this));
        }

        /// <summary>
        /// 插入LOGO图标
        /// </summary>
        private void InsteadImage()
        {
            // The logo location comes from the first child element of the root in this file. A
            // missing file, an empty root or a failed image load leaves the template's logo
            // unchanged, because all errors are swallowed.
            string logoPath = UiServices.Path.WorkStationConfigPath + @"\ReportLogoXml.xml";
            string imagePath = ReadReportLogoXml(logoPath);
            if (!string.IsNullOrEmpty(imagePath))
            {
                try
                {
                    System.Drawing.Image img = new Bitmap(imagePath);
                    MemoryStream ms = new MemoryStream();
                    // The image is re-encoded as a bitmap and passed as raw bytes to the "imgLogo"
                    // component of the template.
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    BinaryReader br = new BinaryReader(ms);
                    byte[] bc1 = ms.ToArray();
                    m_reportControl.SetComponentValue("imgLogo", bc1);
                }
                catch (Exception )
                {
                }
            }
           
        }

        private string ReadReportLogoXml(string path)
        {
            string imgPath = "";
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))//先判断文件是否存在
            {
                doc.Load(path);
                System.Xml.XmlElement root = doc.DocumentElement;  //获取根节点
                if (root.ChildNodes.Count > 0)
                {
                    imgPath = root.ChildNodes[0].InnerText;
                }
            }
            return imgPath;
        }

        #endregion

        #region New

        /// <summary>
        /// 增加表
        /// </summary>
        /// <param name="tbName">数据表名称</param>
        /// <param name="tbStruct">数据表结构</param>
        public void ResetReportDictionary(string tbName, DataTable tbStruct)
        {
            m_reportControl.ResetReportDictionary(tbName,tbStruct);
        }

        /// <summary>
        /// 添加图表
        /// </summary>
        /// <param name="strChartName">图名</param>
        /// <param name="strChartText">图标题</param>
        /// <param name="height"></param>
        /// <param name="dockStyle"></param>
        public Stimulsoft.Report.Chart.StiChart AddChart(string strChartName, string strChartText, double height = 10, Stimulsoft.Report.Components.StiDockStyle dockStyle = Stimulsoft.Report.Components.StiDockStyle.Fill)
        {
            // The dockStyle argument is not forwarded. The chart is always docked with Fill.
            return m_reportControl.AddChart(strChartName, strChartText, height, Stimulsoft.Report.Components.StiDockStyle.Fill);
        }

        /// <summary>
        /// 图表添加数据
        /// </summary>
        /// <param name="chartName">图表名称</param>
        /// <param name="seriesName">序列名称</param>
        /// <param name="tableName">数据表名</param>
        /// <param name="argColumn">X轴列名</param>
        /// <param name="valueColumn">y轴列名</param>
        /// <param name="type">图表类型</param>
        /// <param name="textAfter">标签后缀值 默认为空</param> 
        public bool ChartAddSeries(string chartName, string seriesName, string tableName, string argColumn, string valueColumn, ChartType type, string textAfter = "")
        {
            return m_reportControl.ChartAddSeries(chartName, seriesName, tableName, argColumn, valueColumn, type,textAfter);
        }


        /// <summary>
        /// 图表添加数据
        /// </summary>
        /// <param name="chartName">图表名称</param>
        /// <param name="seriesName">序列名称</param>
        /// <param name="strTbName">数据表名</param>
        /// <param name="argColumn">X轴列名</param>
        /// <param name="valueColumn">y轴列名</param>
        public bool ChartAddSplineSeries(string chartName, string seriesName, string strTbName, string argColumn, string valueColumn, bool isShowMarker = true, bool startFromZero = true, bool isAutoHeight = true, double maximum = 0, double minimum = 0, float stepValue = 0, StiPenStyle penStyle = StiPenStyle.Solid)
        {
            return m_reportControl.ChartAddSplineSeries(chartName, seriesName, strTbName, argColumn, valueColumn, isShowMarker, startFromZero, isAutoHeight, maximum, minimum, stepValue, penStyle);
        }

        /// <summary>
        /// 获取柱状图
        /// </summary>
        /// <returns></returns>
        public StiChart GetStiChart()
        {
            return m_reportControl.GetStiChart();
        }

        /// <summary>
        /// 动态添加表格
        /// </summary>
        public void AppendDynamicTable()
        {
            //动态添加表格
            var count = ReportDataSource.Tables[0].Columns.Count;
            var colHeadList = OnSetColumnHeaderList();
            var colWidthList = OnSetColumnWidthList();
            var colFormatList=OnSetColumnFormatList();
            List<String> colToolTipList=OnSetColumnToolTipList();
            var addingInfoList = new List<ColumnAddingInfo>();

            if (colWidthList == null || colHeadList == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportViewer.CreateColumnInfo", this));
                return;
            }

            for (int i = 0; i < count; i++)
            {
                // Column names are compared upper-cased, so the exclusion checks below ignore
                // case. NotDynamiCreateColumnsStrs is searched as one string, so a column is
                // skipped whenever its name appears anywhere inside it, including inside a longer
                // listed name.
                var name = ReportDataSource.Tables[0].Columns[i].ColumnName.ToUpper();

                if (NotDynamiCreateColumnsStrs != null && NotDynamiCreateColumnsStrs.ToUpper().Contains(name))
                    continue;

                //一些列不需动态添加
                if (BloomedColumnStrToNotCreateColumn != null && name.Contains(BloomedColumnStrToNotCreateColumn.ToUpper()))
                    continue;

                var addinfo = new ColumnAddingInfo();

                addinfo.ColumnName = ReportDataSource.Tables[0].Columns[i].ColumnName;
                // The width, header and format lists are indexed by the column's position in
                // Tables[0], not by how many columns were kept. Each list therefore needs one
                // entry per source column, skipped ones included, or this throws.
                addinfo.ColumnWidth = colWidthList[i];
                addinfo.ColumnHeaderText = colHeadList[i];

                if (colFormatList != null)
                {
                    addinfo.ColumnFormat = colFormatList[i];
                }

                // Report column indices are one-based. A skipped column leaves a gap, so index i+1
                // stays tied to the data column's position.
                addinfo.ColumnIndex = i + 1;
                
                addingInfoList.Add(addinfo);
            }


            // Columns must exist in the report before the sort calls below can name them.
            m_reportControl.AppendDynamicTable(addingInfoList);

            //从工站客户端窗口设置列排序
            //从工站
            BaseReportWindow baseReport = this.Owner as BaseReportWindow;
            if (baseReport != null)
            {
                List<KeyValuePair<string, bool>> sortList = null;

                if (baseReport.ReportSearchOrderTypeList != null)
                    sortList = baseReport.ReportSearchOrderTypeList;
                else if (baseReport.CurrentOrderTypeList != null)
                    sortList = baseReport.CurrentOrderTypeList;

                if (sortList != null)
                {
                    foreach (var keyValuePair in sortList)
                    {
                        m_reportControl.SetReportSort(keyValuePair.Key, keyValuePair.Value);
                    }  
                }
            }

            //主站客户端
            else
            {
                // With no owning report window, the first BaseReportWindow in the application's
                // window collection supplies the sort. Only its CurrentOrderTypeList is used here.
                var collection = System.Windows.Application.Current.Windows;

                foreach (Window wd in collection)
                {
                    if (wd is BaseReportWindow)
                    {
                        baseReport = wd as BaseReportWindow;
                        break;
                    }
                }

                if (baseReport != null && baseReport.CurrentOrderTypeList != null)
                {
                    foreach (var keyValuePair in baseReport.CurrentOrderTypeList)
                    {
                        m_reportControl.SetReportSort(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

        }

        /// <summary>
        /// 动态添加图表
        /// </summary>
        public void AppendDynamicChart(string strChartName, string strChartText, double height = 10, Stimulsoft.Report.Components.StiDockStyle dockStyle = Stimulsoft.Report.Components.StiDockStyle.Fill,
            StiLablePosition lablePosition=StiLablePosition.OutInColumn)
        {
            m_reportControl.AppendDynamicChart(strChartName, strChartText, height, dockStyle,lablePosition);
        }

        public void AppendDynamicChartEx(string strChartName, string strChartText, double height = 10, Stimulsoft.Report.Components.StiDockStyle dockStyle = Stimulsoft.Report.Components.StiDockStyle.Fill,
    StiLablePosition lablePosition = StiLablePosition.OutInColumn, int chartWidth = 0)
        {

            m_reportControl.AppendDynamicChartEx(strChartName, strChartText, height, dockStyle, lablePosition, chartWidth);
        }

        #endregion

        #region 初始数据

        /// <summary>
        /// The order matters. Column definitions must be set before the data source is assigned.
        /// The data must be assigned before OnBuildTableAndCharts and the component, link and sort
        /// settings. PreviewReport comes last so that every setting is in the rendered report.
        /// </summary>
        private void InitData()
        {
            if (FilterDateColumnName != null)
            {
                m_reportControl.FilterDateColumnName = this.FilterDateColumnName;
            }
            
            m_reportControl.ShouldRaiseCustomizingEvent = ShouldRaiseCustomizingEvent;
            m_reportControl.ShouldRaiseDoubleClickEvent = ShouldRaiseDoubleClickEvent;
            m_reportControl.SortColumnsList = this.SortColumnsList;
            m_reportControl.MultiSortColumnsList = this.MultiSortColumnsList;

            //为了动态创建表格增加变量
            if (IsDynamicCreateColumns)
            {
                // Single-table and multi-table column building are exclusive. The single-table
                // mode wins when both flags are set.
                CreateColumns();
            }
            else if (IsDynamicCreateColumnsMulti)
            {
                CreateColumnsMulti();
            }

            //添加一些统一的特殊处理
            OnBuildCharts();

            // OnBuildCharts runs before the data is bound and OnBuildTableAndCharts after it, so
            // subclasses choose which hook fits the work they need.
            m_reportControl.SetReportRecordDataList(this.ReportDataSource);

            OnBuildTableAndCharts();

            #region 插入图片
            InsteadImage();
            #endregion

            #region 设置时间文本
            var dict = OnSetTimeTextValue();

            if (dict != null)
            {
                foreach (var item in dict)
                {
                    m_reportControl.SetComponentValue(item.Key, item.Value);
                }
            }

            #endregion

            #region 设置其他组件特殊的值
            var dictCompoSpecial = SetComponentValue();
            if (dictCompoSpecial != null)
            {
                foreach (var item in dictCompoSpecial)
                {
                    m_reportControl.SetComponentValue(item.Key, item.Value);
                }
            }
            #endregion

            #region 设置Row级别的link
            var dictrowLink = OnSetRowLinkHandle();
            if (dictrowLink != null)
            {
                foreach (var item in dictrowLink)
                {
                    m_reportControl.SetRowLink(item.Key, item.Value,this.IsShowToolTip);
                }
            }
            #endregion

            #region 设置GroupBand级别的Link

            var dictGroupRowLink = OnSetGroupRowLinkHandle();
            if (dictGroupRowLink != null)
            {
                foreach (var item in dictGroupRowLink)
                {
                    // The outer key is passed as the group identifier. Each inner pair is passed
                    // as the key and value for one group header link.
                    foreach (var item2 in item.Value)
                    {
                        m_reportControl.SetGroupHeaderLink(item2.Key, item2.Value, item.Key,this.IsShowToolTip);
                    }

                }
            }
            #endregion

            //从工站客户端窗口设置列排序
            //从工站
            BaseReportWindow baseReport=this.Owner as BaseReportWindow;
            if (baseReport != null)
            {
                List<KeyValuePair<string, bool>> sortList =null;

                if (baseReport.ReportSearchOrderTypeList != null)
                    sortList = baseReport.ReportSearchOrderTypeList;
                else if (baseReport.CurrentOrderTypeList != null)
                    sortList = baseReport.CurrentOrderTypeList;

                if (sortList != null)
                {
                    foreach (var keyValuePair in sortList)
                    {
                        m_reportControl.SetReportSort(keyValuePair.Key, keyValuePair.Value);
                    }  
                }
            }

            //主站客户端
            else
            {
                var collection = System.Windows.Application.Current.Windows;

                foreach (Window wd in collection)
                {
                    if (wd is BaseReportWindow)
                    {
                        baseReport = wd as BaseReportWindow;
                        break;
                    }
                }

                if (baseReport != null && baseReport.CurrentOrderTypeList != null)
                {
                    foreach (var keyValuePair in baseReport.CurrentOrderTypeList)
                    {
                        m_reportControl.SetReportSort(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            // Event handlers are attached here rather than in the constructor, so they exist only
            // after the first load. InitData runs once, which keeps them from being attached
            // twice.
            m_reportControl.OnEmailSendEvent += emailBtn_Click;

            //绑定报表双击事件
            m_reportControl.MouseDoubleClick += m_reportControl_MouseDoubleClick;
            m_reportControl.DataCellRendering += m_reportControl_DataCellRendering;

            //添加右键事件
            this.m_reportControl.ContextMenuOpening += m_reportControl_ContextMenuOpening;

            //添加画布右键事件
            this.m_reportControl.ReportViewer.ContextMenuOpening += ReportViewer_ContextMenuOpening;

             m_reportControl.PreviewReport();

        }

        void ReportViewer_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (ReportViewContextMenuOpening != null)
            {
                ReportViewContextMenuOpening(sender, e);
            }
        }
        
        /// <summary>
        /// 刷新报表
        /// </summary>
        public void RefreshReport()
        {
            if (null != this.m_reportControl)
            {
                // The two zero arguments are passed straight through to the control's refresh.
                m_reportControl.RefreshReport(0, 0);
            }
        }

        /// <summary>
        /// 清楚控件里面的内容
        /// </summary>
        /// <param name="count"></param>
        public void Clear(int count)
        {
            if (null != m_reportControl)
            {
                m_reportControl.ClearComponents(count);
            }
        }

        /// <summary>
        /// 邮件按钮事件 当前报表转成excel发送到邮箱
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void emailBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The file name carries a timestamp to the second, so two exports in the same
                // second target the same file.
                string filePath = WelneTro.Services.UiServices.Path.AppPath + @"\Reports" + @"\"
                    + "Report_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
                FileStream fs = File.Create(filePath);
                //导出报表到Excel file
                m_reportControl.ReportViewer.GetCurrentReport().ExportDocument(StiExportFormat.Excel, fs);
                // The stream is closed before the email dialog opens, so the dialog can read the
                // finished file. The file is deleted when the dialog's state changes. Any failure
                // is swallowed silently.
                fs.Close();
                //调用邮件发送窗口
                var sendEmailDialog = new SendEmailDialog(filePath);
                sendEmailDialog.ShowDialog(
                     delegate(object senderx, UiWindowStateChangedEventArgs args)
                     {
                         //发送完成后，引发关闭窗口事件删除Excel file 
                        File.Delete(filePath);
                     },false,false);
            }
            catch (Exception)
            {

            }
        }
 
        /// <summary>
        /// 上下文菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_reportControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // TagValue is refreshed only when a subscriber exists and a component was clicked.
            // Otherwise it keeps the value from an earlier click, or an empty string at first.
            if (ReportContextMenuOpening != null && m_reportControl.ComponentClicked != null)
            {
                TagValue = m_reportControl.ComponentClicked.TagValue;
                ReportContextMenuOpening(sender, e);
            }
        }

        public object TagValue = string.Empty;
        public Stimulsoft.Report.Components.StiComponent ComponentClicked
        {
            get { return m_reportControl.ComponentClicked; }
            set { m_reportControl.ComponentClicked = value; }
        }
        /// <summary>
        /// 单元格绘制事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_reportControl_DataCellRendering(object sender, ReportDataRenderingEventArgs e)
        {
            if (ReportDataCellRendering != null)
            {
                ReportDataCellRendering(sender, e);
            }
        }

        /// <summary>
        /// 报表双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_reportControl_MouseDoubleClick(object sender, EventArgs e)
        {
            if (ReportMouseDoubleClick != null)
            {
                ReportMouseDoubleClick(sender, e);
            }
        }

        /// <summary>
        /// 创建报表列
        /// </summary>
        private void CreateColumns()
        {
           
            //动态添加表格
            var count = this.ReportDataSource.Tables[0].Columns.Count;
            var colHeadList = OnSetColumnHeaderList();
            var colWidthList = OnSetColumnWidthList();

            if (colWidthList == null || colHeadList == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportViewer.CreateColumnInfo", this));
                return;
            }
            // The first template column (index 0) is removed before the generated columns are
            // added, so the template's placeholder column does not appear in the report.
            m_reportControl.DoRemoveColumnFirst = true;
            m_reportControl.ColumnDeletingIndices = new List<int>() { 0 };
            m_reportControl.ColumnAddingInfoList = new List<ColumnAddingInfo>();

            for (int i = 0; i < count; i++)
            {
                var name = ReportDataSource.Tables[0].Columns[i].ColumnName.ToUpper();
                if (NotDynamiCreateColumnsStrs != null && NotDynamiCreateColumnsStrs.ToUpper().Contains(name))
                    continue;
                var addinfo = new ColumnAddingInfo();

                addinfo.ColumnName = ReportDataSource.Tables[0].Columns[i].ColumnName;
                // Widths and headers are indexed by the source column's position, so each list
                // needs an entry for every column, including those excluded by name.
                addinfo.ColumnWidth = colWidthList[i];
                addinfo.ColumnHeaderText = colHeadList[i];
                addinfo.ColumnIndex = i + 1;
                m_reportControl.ColumnAddingInfoList.Add(addinfo);
            }
 
        }

        private void CreateColumnsMulti()
        {

            //动态添加表格
            var colHeadListMulti = OnSetColumnHeaderListMulti();
            var colWidthListMulti = OnSetColumnWidthListMulti();

            if (colWidthListMulti == null || colHeadListMulti == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportViewer.CreateColumnInfo", this));
                return;
            }
            m_reportControl.DoRemoveColumnFirst = true;
            m_reportControl.IsDynamicCreateColumnsMulti = true;
            m_reportControl.ColumnDeletingIndices = new List<int>() { 0 };
            m_reportControl.ColumnAddingInfoListMulti = new List<List<ColumnAddingInfo>>();

            // Each table k needs its own inner width and header lists, positioned like Tables[k].
            // Every table's column indices start again at 1.
            for (int k = 0; k < ReportDataSource.Tables.Count; k++)
            {
                var colAdd = new List<ColumnAddingInfo>();
                for (int i = 0; i < ReportDataSource.Tables[k].Columns.Count; i++)
                { 
                    var name = ReportDataSource.Tables[k].Columns[i].ColumnName.ToUpper();
                    if (NotDynamiCreateColumnsStrs != null && NotDynamiCreateColumnsStrs.ToUpper().Contains(name))
                        continue;
                    var addinfo = new ColumnAddingInfo();
    
                    addinfo.ColumnName = ReportDataSource.Tables[k].Columns[i].ColumnName;
                    addinfo.ColumnWidth = colWidthListMulti[k][i];
                    addinfo.ColumnHeaderText = colHeadListMulti[k][i];
                    addinfo.ColumnIndex = i + 1;
                    colAdd.Add(addinfo);
                }
                m_reportControl.ColumnAddingInfoListMulti.Add(colAdd);
            }

        }

        #endregion

        #region 添加经过整理的扩展方法

        /// <summary>
        /// 设置主表中时间的显示
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, string> OnSetTimeTextValue()
        {
            return null;
        }

        /// <summary>
        /// 构建图表
        /// </summary>
        public virtual void OnBuildCharts()
        {

        }

        /// <summary>
        /// 构建表格和图表
        /// </summary>
        public virtual void OnBuildTableAndCharts()
        { 

        }

        /// <summary>
        /// 设置行级跳转处理
        /// </summary>
        public virtual Dictionary<string, string> OnSetRowLinkHandle()
        {
            return null;
        }

        /// <summary>
        /// 设置组件的值
        /// </summary>
        public virtual Dictionary<string, byte[]> SetComponentValue()
        {
            return null;
        }

        public virtual Dictionary<string,Dictionary<string,string>> OnSetGroupRowLinkHandle()
        {
            return null;
        }

        /// <summary>
        /// A subclass that enables dynamic columns must override this and OnSetColumnWidthList. If
        /// either returns null, a message is shown and no columns are built.
        /// </summary>
        public virtual List<string> OnSetColumnHeaderList()
        {
            return null;
        }

        public virtual List<string> OnSetColumnToolTipList()
        {
            return null;
        }

        public virtual List<string> OnSetColumnFormatList()
        {
            return null;
        }

        /// <summary>
        /// 设置报表的列宽
        /// </summary>
        /// <returns></returns>
        public virtual List<double> OnSetColumnWidthList()
        {
            return null;
        }
                
        /// <summary>
        /// 设置多表报表的列头标签，对应多个表
        /// </summary>
        /// <returns></returns>
        public virtual List<List<string>> OnSetColumnHeaderListMulti()
        {
            return null;
        }

        public virtual List<List<double>> OnSetColumnWidthListMulti()
        {
            return null;
        }

        /// <summary>
        /// 设置报表列头的排序
        /// </summary>
        /// <returns></returns>
        public virtual List<KeyValuePair<string, bool>> OnSetReportSort()
        {
            return null;
        }
        #endregion

        #region 修改图的样式

        /// <summary>
        /// 修改图表的背景颜色
        /// </summary>
        /// <param name="backColor">背景颜色</param>
        /// <param name="chartName">图表名称</param>
        public void ModifyChartBackColor(System.Drawing.Color backColor, string chartName = null, int xAixLablesAngel = 0, int yAixLablesAngel = 0,
            string xAixTitle = "", string yAixTitle = "")
        {
            m_reportControl.ModifyChartBackColor(backColor, chartName, xAixLablesAngel, yAixLablesAngel, xAixTitle, yAixTitle);
        }

        /// <summary>
        /// 修改图标某个序列的颜色
        /// </summary>
        /// <param name="backColor">背景颜色</param>
        /// <param name="chartName">图表名称</param>
        /// <param name="SeriesName">序列名称</param>
        public void ModifyChartSeriesColor(System.Drawing.Color backColor, string chartName = null, string SeriesName = null)
        {
            m_reportControl.ModifyChartSeriesColor(backColor, chartName, SeriesName);
        }

        #endregion
    }
}
