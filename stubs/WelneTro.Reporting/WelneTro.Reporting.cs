// Stand-in for WelneTro.Reporting, the report viewer control of the WelneTro platform that shows
// report templates (.mrt) rendered by Stimulsoft. The assembly is not available; only the
// members 022 LanraBex.Windows calls. There is no renderer: the control keeps the template path,
// data, columns and settings it is given and draws nothing; no chart or series is made.
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Chart;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Events;

namespace WelneTro.Reporting
{
    /// <summary>
    /// The information card the report being shown was opened from.
    /// </summary>
    public static class ReportTitleHelper
    {
        public static object s_informationCard;
    }

    public enum ChartType { Column, Bar, Line, Spline, Pie, Area }

    public class ColumnAddingInfo
    {
        public string ColumnName { get; set; }
        public double ColumnWidth { get; set; }
        public string ColumnHeaderText { get; set; }
        public string ColumnFormat { get; set; }
        public int ColumnIndex { get; set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public Exception ExceptionInfo { get; set; }
    }

    public class ReportDataRenderingEventArgs : EventArgs
    {
        public StiComponent Component { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The report canvas.
    /// </summary>
    public class ReportViewerControl : UserControl
    {
        private readonly StiReport m_report = new StiReport();

        public StiReport GetCurrentReport() { return m_report; }
    }

    public class ReportingControl : UserControl
    {
        private readonly ReportViewerControl m_viewer = new ReportViewerControl();
        private readonly Dictionary<string, object> m_componentValues = new Dictionary<string, object>();

        public event EventHandler<ExceptionEventArgs> ReportException;
        public event EventHandler<ReportDataRenderingEventArgs> DataCellRendering;
        public event RoutedEventHandler OnEmailSendEvent;
        public event EventHandler<EventArgs> ReportLoadedEvent;
        public event EventHandler<EventArgs> ReportPrintedEvent;
        public event EventHandler<StiExportEventArgs> ReportSaveAsEvent;

        public ReportingControl()
        {
            Content = m_viewer;
        }

        public ReportViewerControl ReportViewer { get { return m_viewer; } }
        public string ReportTempltePath { get; set; }
        public string ReportTitleName { get; set; }
        public string FilterDateColumnName { get; set; }
        public bool ShouldRaiseCustomizingEvent { get; set; }
        public bool ShouldRaiseDoubleClickEvent { get; set; }
        public List<string> SortColumnsList { get; set; }
        public List<List<string>> MultiSortColumnsList { get; set; }
        public bool DoRemoveColumnFirst { get; set; }
        public bool IsDynamicCreateColumnsMulti { get; set; }
        public List<int> ColumnDeletingIndices { get; set; }
        public List<ColumnAddingInfo> ColumnAddingInfoList { get; set; }
        public List<List<ColumnAddingInfo>> ColumnAddingInfoListMulti { get; set; }
        public StiComponent ComponentClicked { get; set; }
        public DataSet ReportDataSet { get; private set; }

        /// <summary>
        /// The first table of the data given.
        /// </summary>
        public DataTable ReportDataTable
        {
            get { return ReportDataSet != null && ReportDataSet.Tables.Count > 0 ? ReportDataSet.Tables[0] : null; }
        }

        public void SetReportRecordDataList(DataSet data) { ReportDataSet = data; }
        public void SetComponentValue(string name, object value) { m_componentValues[name] = value; }
        public void ResetReportDictionary(string tableName, DataTable tableStruct) { }
        public void AppendDynamicTable(List<ColumnAddingInfo> columns) { ColumnAddingInfoList = columns; }
        public void SetReportSort(string column, bool ascending) { }
        public void SetRowLink(string component, string link, bool showToolTip) { }
        public void SetGroupHeaderLink(string component, string link, string group, bool showToolTip) { }
        public StiChart AddChart(string name, string text, double height, StiDockStyle dockStyle) { return null; }
        public bool ChartAddSeries(string chartName, string seriesName, string tableName, string argColumn, string valueColumn, ChartType type, string textAfter) { return false; }
        public bool ChartAddSplineSeries(string chartName, string seriesName, string tableName, string argColumn, string valueColumn, bool isShowMarker, bool startFromZero, bool isAutoHeight, double maximum, double minimum, float stepValue, StiPenStyle penStyle) { return false; }
        public StiChart GetStiChart() { return null; }
        public void AppendDynamicChart(string name, string text, double height, StiDockStyle dockStyle, StiLablePosition lablePosition) { }
        public void AppendDynamicChartEx(string name, string text, double height, StiDockStyle dockStyle, StiLablePosition lablePosition, int chartWidth) { }
        public void ModifyChartBackColor(System.Drawing.Color backColor, string chartName, int xAixLablesAngel, int yAixLablesAngel, string xAixTitle, string yAixTitle) { }
        public void ModifyChartSeriesColor(System.Drawing.Color backColor, string chartName, string seriesName) { }
        public void PreviewReport() { }
        public void RefreshReport(int x, int y) { }
        public void ClearComponents(int count) { }
        public void UnRegisterReportEvent() { }
    }
}
