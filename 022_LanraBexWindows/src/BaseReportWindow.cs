/*
 * Provides a base report window that runs one SQL query per server connection, collects the
 * replies into one DataSet and shows the result to the user. Subclasses supply the SQL, the empty
 * DataSet and the column mapping through virtual hooks. Finished sends the query, lets the
 * subclass build a report dialog, and then hooks that dialog's ReportingControl for logging and
 * closing. The quick-search button sends the same rewritten SQL but shows the rows in a sortable
 * grid popup with an Excel export. Both paths share the cancel flag, the pending-reply counter and
 * a welcome dialog that is opened on ReportShowing and closed on ReportShowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Input;
using WelneTro.Services;
using WelneTro.UiMessage;
using WelneTro.MessageCommonStruct;
using WelneTro.Utility;
using WelneTro.Tree;
using WelneTro.Reporting;
using SyvoRo.Data;
using SyvoRo.Windows.Controls;
using System.Data;
using System.Xml.Linq;
using LanraBex.Helper;
using System.Windows.Data;
using LanraBex.Windows.UiDataGridViewControl;
using System.Windows.Media;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Threading;
using LanraBex.Windows.Dialog;

namespace LanraBex.Windows
{
    /// <summary>
    /// Wizard window that adds report querying to BaseWizardWindow. The constructor wires the four
    /// report events to its own handlers, so these steps always happen: a loading dialog opens on
    /// ReportShowing, its status text is updated on ReportDataProcessing and ReportDataProcessed,
    /// and it closes on ReportShowed.
    /// </summary>
    public class BaseReportWindow : BaseWizardWindow
    {
        /// <summary>
        /// When set on another open report window, item_Closed closes this window instead of that
        /// one once the report dialog is closed.
        /// </summary>
        private bool m_isCustomReportWindow;
        public bool IsCustomReportWindow
        {
            get
            {
                return m_isCustomReportWindow;
            }
            set
            {
                m_isCustomReportWindow = value;
            }
        }
        /// <summary>
        /// Set only from the welcome dialog's close button. Reply callbacks check it after their
        /// final message and return before showing anything, so a cancelled search leaves no result
        /// window.
        /// </summary>
        private bool m_IsCancelSearching = false;
        /// <summary>
        /// Folder under the workstation config path that holds ReportRelation.xml. It keeps
        /// "Report" unless the static constructor finds an override.
        /// </summary>
        public static string s_ReportFolderName = "Report";
        /// <summary>
        /// ReportingControl found inside the last report dialog. Its loaded, save-as and printed
        /// events are used for logging until the dialog closes.
        /// </summary>
        private WelneTro.Reporting.ReportingControl m_SearchReportControl = null;
        /// <summary>
        /// Distinct connections that received a query in the latest search. Finished treats an
        /// empty list after its send loop as "nothing was sent" and raises ReportShowed at once.
        /// </summary>
        private List<WelneTro.UiMessage.UiServerTcpCommunication> m_CurrentSearchCommunications = null; //记录使用的数据库连接
        /// <summary>
        /// Another open BaseReportWindow noted while scanning the application's windows after a
        /// report is shown. item_Closed uses it to decide which window to close.
        /// </summary>
        private BaseReportWindow m_saveTimeSpanWindow = null;
        private List<KeyValuePair<string, bool>> m_currentOrderTypeList = null;
        public virtual List<KeyValuePair<string, bool>> CurrentOrderTypeList
        {
            get { return m_currentOrderTypeList; }
            set { m_currentOrderTypeList = value; }
        }//记录所有的排序方式
        private List<KeyValuePair<string, bool>> m_reportSearchOrderTypeList = null;
        /// <summary>
        /// Sort order for the quick-search grid. Each key is a source column caption that is
        /// translated through columnsName, and the value is true for ascending and false for
        /// descending.
        /// </summary>
        public List<KeyValuePair<string, bool>> ReportSearchOrderTypeList
        {
            get { return m_reportSearchOrderTypeList; }
            set { m_reportSearchOrderTypeList = value; }
        }//记录快速查询排序方式
        /// <summary>
        /// Status line of the most recently built quick-search popup. Export progress and
        /// completion text are written here, so a new popup takes over the text from an older one.
        /// </summary>
        TextBlock textBlock;
        /// <summary>
        /// Reads TabWindowFolderConfig.xml once per process and takes the value attribute of the
        /// Folder whose key is ReportManage. A missing file, a missing node or any exception leaves
        /// the default "Report".
        /// </summary>
        static BaseReportWindow()
        {
            try
            {
                string fileName = UiServices.Path.WorkStationConfigPath + @"\TabWindowFolderConfig.xml";
                if (File.Exists(fileName))
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops XmlDocument from fetching external DTDs or entities
                    // while loading.
                    doc.XmlResolver = null;
                    doc.Load(fileName);
                    XmlNode node = doc.SelectSingleNode("/TabWindowFolders/Folder[@key='ReportManage']");
                    if (node != null)
                    {
                        s_ReportFolderName = node.Attributes["value"].Value;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a source column caption to the property name used for the grid column and binding.
        /// SetColumnsName in a subclass fills it.
        /// </summary>
        private Dictionary<string, string> columnsName = new Dictionary<string, string>();
        /// <summary>
        /// Captions whose columns are left out of the grid and removed from exported data. Only the
        /// keys are used.
        /// </summary>
        private Dictionary<string, string> removeColumnsName = new Dictionary<string, string>();
        /// <summary>
        /// Maps a source column caption to a .NET date format string. The grid binding and the
        /// export conversion use this format.
        /// </summary>
        private Dictionary<string, string> dateFormats = new Dictionary<string, string>();
        /// <summary>
        /// Loading dialog created on ReportShowing and closed on ReportShowed or by its close
        /// button. It is touched only through its own Dispatcher because the report events can fire
        /// from reply callbacks.
        /// </summary>
        private WelcomeHasCloseButtonDialog m_welcomeDialog = null;
        private bool m_isCheckMemoryResident = true;
        /// <summary>
        /// True from the moment a query is sent until any reply arrives. A new search that starts
        /// while it is true returns right after MakeDataSet, so a second search cannot start while
        /// the first still waits.
        /// </summary>
        private bool m_isReturnReportData = false;
        private bool isShowSaveAsButton = false;
        private bool m_isShowQuickSearchButton = false;
        /// <summary>
        /// Subscribes to its own events in the constructor, so the loading-dialog handling runs
        /// even if a subclass never adds handlers.
        /// </summary>
        public BaseReportWindow()
            : base()
        {
            ReportShowing += this.BaseReportWindow_ReportShowing;
            ReportShowed += BaseReportWindow_ReportShowed;
            ReportDataProcessing += BaseReportWindow_ReportDataProcessing;
            ReportDataProcessed += BaseReportWindow_ReportDataProcessed;
            this.Loaded += BaseReportWindow_Loaded;
            Closed += BaseReportWindow_Closed;
        }

        /// <summary>
        /// Unsubscribes itself and queues a full garbage collection on the application dispatcher,
        /// so the collection runs after the close has finished instead of during it.
        /// </summary>
        void BaseReportWindow_Closed(object sender, EventArgs e)
        {
            Closed -= BaseReportWindow_Closed;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                GC.Collect();
            }));
        }

        /// <summary>
        /// Runs once, because the handler removes itself. Buttons are added here and not in the
        /// constructor because the IsShow* flags are usually set after construction.
        /// </summary>
        void BaseReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= BaseReportWindow_Loaded;
            if (isShowSaveAsButton)
            {
                Button btn = new Button();
                btn.Content = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.SaveAs", this);
                btn.Width = 60;
                btn.Height = 22;
                btn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                btn.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                btn.Click += new RoutedEventHandler(btnSaveAs_Click);
                btn.Margin = new Thickness(10, 0, 10, 0);
                // Inserting at index 0 puts the button first in the panel. The quick-search button
                // is inserted afterwards at index 0 too, so when both are shown it ends up before
                // Save As.
                m_buttonPanel.Children.Insert(0, btn);
            }
            InitailQuickSearchButton();
        }

        /// <summary>
        /// Asks for a template name and type, has the subclass write the template XML through
        /// SaveAs, and on success records the template in CustomReport.xml and ReportRelation.xml.
        /// Any exception is reported as a save failure.
        /// </summary>
        void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            ReportTemplateSaveAsDialog dialog = new ReportTemplateSaveAsDialog();
            dialog.ShowDialog(delegate(object obj, UiWindowStateChangedEventArgs args)
            {
                if (dialog.DialogResult == DialogResult.OK)
                {
                    try
                    {
                        // The file id is the string hash of the template name plus the current
                        // time text. It can be negative, for example -12345, which gives the file
                        // name "-12345.xml".
                        int fileId = (dialog.TemplateName + DateTime.Now.ToString()).GetHashCode();
                        string fileDirPath = string.Format(@"{0}\{1}\Report\", WelneTro.Services.UiServices.Path.CachePath, WelneTro.Services.UiServices.Path.WorkStationName);
                        string filePath = string.Format(@"{0}{1}.xml", fileDirPath, fileId);
                        if (!Directory.Exists(fileDirPath))
                        {
                            Directory.CreateDirectory(fileDirPath);
                        }
                        if (SaveAs(filePath))
                        {
                            // The type's simple name: for a type named A.B.SalesReport the
                            // substring after the last dot is "SalesReport".
                            string parentLibraryName = this.GetType().ToString();
                            parentLibraryName = parentLibraryName.Substring(parentLibraryName.LastIndexOf('.') + 1);
                            string libraryName = "OpenReportDialog";
                            // The library name records which open dialog reloads this template.
                            // Windows that use a time span need the time-span variant.
                            if (IsSelectTimeSpan)
                            {
                                libraryName = "OpenReportTimeSpanDialog";
                            }
                            // The hashed file id becomes the ReportKey, and the dialog's template
                            // name serves as both name and title.
                            SaveReportTemplate(s_ReportFolderName, dialog.CurrentReportTypeKey, fileId.ToString(), dialog.TemplateName, dialog.TemplateName, dialog.TemplateDesc, libraryName, parentLibraryName, filePath);
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.ReportTemplateSaveSuccess", this));
                            var eventArgs = new ReportDataSaveEventArgs(filePath);
                            OnReportTemplateSaveComplete(eventArgs);
                        }
                        else
                        {
                            // The subclass may explain the failure. Its text is appended after a
                            // localized "reason" label only when it is not empty.
                            string msg = SaveReportFaileReason();
                            string text = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.ReportTemplateSaveFail", this);
                            if (!string.IsNullOrEmpty(msg))
                            {
                                text = text + MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.Reason", this) + msg;
                            }
                            UiMessageBox.ShowDialog(text);
                        }
                    }
                    catch
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.ReportTemplateSaveFail", this));
                    }
                }
            }, false, false);
        }

        /// <summary>
        /// Adds the quick-search button to the panel only when IsShowQuickSearchButton was set
        /// before Loaded. The wider left margin separates it from the buttons after it.
        /// </summary>
        private void InitailQuickSearchButton()
        {
            if (m_isShowQuickSearchButton)
            {
                Button btn = new Button();
                btn.Content = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.QuickSearch", this);
                btn.Width = 60;
                btn.Height = 22;
                btn.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                btn.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                btn.Margin = new Thickness(100, 0, 10, 0);
                btn.Click += btnQuickSearch_Click;
                m_buttonPanel.Children.Insert(0, btn);
            }
        }

        /// <summary>
        /// Shows quick-search results in a popup with a grid, export and close buttons. It is
        /// called once, after the last server has answered. An empty result shows a no-record
        /// message and still raises ReportShowed, so the loading dialog closes.
        /// </summary>
        private void QuickSearchViewShow(DataSet dataSet)
        {
            if (dataSet == null || dataSet.Tables.Count == 0
                || dataSet.Tables[0].Rows.Count == 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.NoRecord", this));
                OnReportShowed(new EventArgs());
                return;
            }
            // The mapping is rebuilt for every popup. Clearing first keeps entries from an earlier
            // search from staying behind if the subclass adds only some keys.
            columnsName.Clear();
            removeColumnsName.Clear();
            dateFormats.Clear();
            SetColumnsName(ref columnsName, ref removeColumnsName, ref dateFormats);
            // Raising ReportDataProcessed here switches the loading dialog to its loaded text
            // before the popup is built.
            OnReportDataProcessed(new EventArgs());


            BasePopupDialog popupDialog = new BasePopupDialog();
            popupDialog.MaximizeButtonVisibility = Visibility.Visible;
            popupDialog.Header = GetReportTitle();
            UiDataGridView dataGrid = new UiDataGridView();
            // Builds the grid columns from table 0 and renames the mapped DataColumns. The sort
            // string below relies on these new names.
            CreateDataGrid(dataGrid, dataSet);

            dataGrid.CanUserSortColumns = true;
            // A double click passes the selected DataRowView and the whole DataSet to the subclass
            // hook. The base hook does nothing.
            dataGrid.MouseDoubleClick += delegate(object sender, MouseButtonEventArgs e)
            {
                ShowDoubleClickWindow(dataGrid.SelectedItem, dataSet);
            };
            dataGrid.Margin = new Thickness(2);
            DataView dataView = dataSet.Tables[0].DefaultView;
            // Builds a DataView sort string. For example, [("A",true),("B",false)] with A→"Name"
            // and B→"Time" gives "Name asc  , Time desc ". A key missing from columnsName throws
            // inside the try, which logs the error and leaves the view unsorted.
            if (ReportSearchOrderTypeList != null && ReportSearchOrderTypeList.Count > 0)
            {
                try
                {
                    string sortStr = string.Empty;
                    foreach (KeyValuePair<string, bool> kvp in ReportSearchOrderTypeList)
                    {
                        if (!string.IsNullOrWhiteSpace(sortStr))
                        {
                            sortStr += " , ";
                        }
                        sortStr += columnsName[kvp.Key] + (kvp.Value ? " asc " : " desc ");
                    }
                    if (!string.IsNullOrWhiteSpace(sortStr))
                    {
                        dataView.Sort = sortStr;
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.WriteLog("报表快速查询设置排序出错：" + ex.Message);
                }
            }
            // The grid binds to the table's DefaultView, so the sort set above and the grid's own
            // column sorting act on the same view.
            dataGrid.ItemsSource = dataView;

            Button btnExport = new Button();
            btnExport.Content = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.Export", this);
            // The export handler reads the DataSet back from Tag, so a popup's export always uses
            // that popup's data.
            btnExport.Tag = dataSet;
            btnExport.Click += btnExport_Click;
            btnExport.Width = 60;
            btnExport.Height = 22;
            btnExport.Margin = new Thickness(10, 5, 90, 5);
            btnExport.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            btnExport.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

            Button btnClose = new Button();
            btnClose.Content = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.Close", this);
            btnClose.Click += delegate(object sender, RoutedEventArgs obj)
            {
                popupDialog.Close();
            };
            btnClose.Width = 60;
            btnClose.Height = 22;
            btnClose.Margin = new Thickness(10, 5, 5, 5);
            btnClose.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            btnClose.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

            // Replaces the shared status field, so progress from later exports appears in this
            // popup.
            textBlock = new TextBlock();
            textBlock.Margin = new Thickness(10, 5, 190, 5);
            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

            Grid grid = new Grid();
            grid.Margin = new Thickness(3);
            // Row 0 takes the remaining height for the grid. Row 1 is auto-sized and holds the
            // status text and the two buttons, kept apart only by their right margins.
            grid.RowDefinitions.Add(new RowDefinition());
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rd);

                grid.Children.Add(dataGrid);
                Grid.SetRow(dataGrid, 0);
                grid.Children.Add(textBlock);
                Grid.SetRow(textBlock, 1);
                grid.Children.Add(btnExport);
                Grid.SetRow(btnExport, 1);
                grid.Children.Add(btnClose);
                Grid.SetRow(btnClose, 1);
                popupDialog.Content = grid;
                popupDialog.ShowDialog(null, false, false);
            }
        }

        /// <summary>
        /// Adds a text column only for captions mapped in columnsName and not listed in
        /// removeColumnsName. Columns that are not mapped keep their names and stay out of the
        /// grid. A date format on the caption becomes the binding's StringFormat.
        /// </summary>
        private void CreateDataGrid(UiDataGridView dataGrid, DataSet dataSet)
        {
            foreach (DataColumn dataColumn in dataSet.Tables[0].Columns)
            {
                string propertyName = "";
                string caption = dataColumn.Caption;
                bool isInclued = columnsName.TryGetValue(dataColumn.Caption, out propertyName);
                if (isInclued && !removeColumnsName.ContainsKey(dataColumn.Caption))
                {
                    // The DataColumn itself is renamed so that a Binding by property name finds
                    // the value in each DataRowView.
                    dataColumn.ColumnName = propertyName;
                    Binding binding = new Binding(propertyName);
                    if (dateFormats.ContainsKey(caption))
                    {
                        binding.StringFormat = dateFormats[caption];
                    }
                    dataGrid.Columns.Add(new DataGridTextColumn() { Header = propertyName, Binding = binding });
                }
            }
        }

        /// <summary>
        /// Hook for a double click on a quick-search row. selectItem is the grid's SelectedItem and
        /// may be null.
        /// </summary>
        public virtual void ShowDoubleClickWindow(object selectItem, DataSet dataSet)
        {

        }
        /// <summary>
        /// Hook in which a subclass fills the three maps: caption to property name, captions to
        /// remove, and caption to date format.
        /// </summary>
        public virtual void SetColumnsName(ref Dictionary<string, string> columnsName, ref Dictionary<string, string> removeColumnsName, ref Dictionary<string, string> formatColumn)
        { }
        /// <summary>
        /// Copies table 0 into a new DataSet for export and writes date columns as formatted
        /// strings, so the spreadsheet shows the same text as the grid. Columns are matched by
        /// caption and rows are copied by position.
        /// </summary>
        private DataSet CloneDataSet(DataSet dataSet)
        {
            DataSet newDataSet = new DataSet();
            DataTable newTable = new DataTable();
            foreach (DataColumn item in dataSet.Tables[0].Columns)
            {
                bool hasAdd = false;
                // Looks for the columnsName entry whose property name equals this column's
                // caption. If its source caption has a date format, the copy uses a string column
                // so it can hold the formatted text.
                var columnList = columnsName.Where(kvp => kvp.Value == item.Caption);
                if (columnList.Count() > 0)
                {
                    if (dateFormats.ContainsKey(columnList.ElementAt(0).Key))
                    {
                        DataColumn newColumn = new DataColumn(item.Caption, Type.GetType("System.String"));
                        newTable.Columns.Add(newColumn);
                        hasAdd = true;
                    }
                }
                if (!hasAdd)
                {
                    DataColumn newColumn = new DataColumn(item.Caption, item.DataType);
                    newTable.Columns.Add(newColumn);
                }
            }
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                DataRow newRow = newTable.NewRow();
                // Copies values by index, which works because the new table's columns were added
                // in the same order as the source columns.
                for (int i = 0; i < row.ItemArray.Count(); i++)
                {
                    newRow[i] = row.ItemArray[i];
                }
                // For each date-format caption, the mapped property name chooses the column to
                // rewrite. DBNull values are left as they are and any other value is converted to
                // DateTime and formatted.
                foreach (var kvp in dateFormats)
                {
                    var list = columnsName.Where(k => k.Key == kvp.Key);
                    if (list.Count() > 0)
                    {
                        var kvp1 = list.ElementAt(0);
                        string name = kvp1.Value;
                        if (dataSet.Tables[0].Columns.Contains(name))
                        {
                            if (newRow[name] != DBNull.Value)
                            {
                                newRow[name] = Convert.ToDateTime(newRow[name]).ToString(kvp.Value);
                            }
                        }
                    }
                }
                newTable.Rows.Add(newRow);
            }
            newDataSet.Tables.Add(newTable);
            return newDataSet;
        }

        /// <summary>
        /// Exports the popup's data as an .xls file. The work is done on the clone, so the grid's
        /// own table is not changed. The button stays disabled until the export callback runs.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            DataSet dataSet = btn.Tag as DataSet;
            DataSet cloneDataSet = CloneDataSet(dataSet);
            // Removed columns are dropped from the clone by caption. Columns already renamed by
            // CreateDataGrid no longer match and stay in the clone.
            foreach (var kvp in removeColumnsName)
            {
                if (cloneDataSet.Tables[0].Columns.Contains(kvp.Key))
                {
                    cloneDataSet.Tables[0].Columns.Remove(kvp.Key);
                }
            }
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.CanNotExport", this),
                    MultiLanguageHelper.GetMultiLanguage("Common.MesageBoxTitle"), UiMessageButtons.OKButton);
                return;
            }
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            // The filter text comes from the language resources and is always paired with the
            // *.xls pattern.
            dialog.Filter = MultiLanguageHelper.GetMultiLanguage("Excel.xml", this) + "|*.xls";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && dialog.FileName != null && dialog.FileName != "")
            {
                Button exportBtn = sender as Button;
                if (exportBtn != null)
                {
                    exportBtn.IsEnabled = false;
                }
                var excelManipulater = new ExcelManipulater();
                excelManipulater.ExportProgressChanged += this.excelManipulater_ExportProgressChanged;
                // The completion callback may run off the UI thread, so it hands back to this
                // window's Dispatcher before touching the button, the status text or message
                // boxes.
                excelManipulater.ExportToExcel(cloneDataSet, dialog.FileName, (ret, errorMsg) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (exportBtn != null)
                        {
                            textBlock.Text = "";
                            exportBtn.IsEnabled = true;
                        }
                        if (ret == true)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.ExportSuccess", this),
                                MultiLanguageHelper.GetMultiLanguage("Common.MesageBoxTitle"), UiMessageButtons.OKButton);
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.ExportFailed", this),
                                MultiLanguageHelper.GetMultiLanguage("Common.MesageBoxTitle"), UiMessageButtons.OKButton);
                            TestHelper.WriteLog("调用ExportToExcel导出信息单元分组失败，错误码为：" + errorMsg);
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Progress events are also marshalled to the Dispatcher. The localized format receives the
        /// total count first and the exported count second.
        /// </summary>
        void excelManipulater_ExportProgressChanged(object sender, ExportProgressChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    textBlock.Text = string.Format(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.ExportProgress", this), e.TotalCount, e.ExportedCount);
                }));
        }

        /// <summary>
        /// Runs the quick search. It asks the subclass for one SQL string per connection, rewrites
        /// each one to add a row limit, sends them all, and merges every reply into the DataSet
        /// from MakeDataSet. It opens the popup when the counter of servers still sending reaches
        /// zero.
        /// </summary>
        private void btnQuickSearch_Click(object sender, RoutedEventArgs e)
        {
            m_CurrentSearchCommunications = new List<WelneTro.UiMessage.UiServerTcpCommunication>();
            WelneTro.Reporting.ReportTitleHelper.s_informationCard = this.Tag;
            m_IsCancelSearching = false;
            // A null map means the subclass has nothing to run, so nothing happens and no event
            // fires. Otherwise ReportSearcheFinished fires before any query is sent.
            var sqlDic = GenerateSqlRequest();
            if (sqlDic == null)
                return;
            else
                OnReportSearcheFinished(new EventArgs());
            // The subclass supplies the DataSet that replies are merged into. Null stops the
            // search before the loading dialog is shown.
            DataSet dataSet = MakeDataSet();
            int serverCount = 0;
            // 收集返回报文中包含的错误信息
            StringBuilder errTipBuilder = new StringBuilder();
            if (dataSet == null)
                return;
            else
            {
                if (m_isReturnReportData)
                {
                    return;
                }
                OnReportShowing(new EventArgs());
            }
            // The loop only sends requests. Every result is handled later in the callbacks, which
            // share dataSet, serverCount and errTipBuilder.
            foreach (var item in sqlDic)
            {
                string sql = item.Value;
                var commu = item.Key;


                // Entries with no connection or empty SQL are skipped and do not count toward
                // serverCount.
                if (commu == null || string.IsNullOrEmpty(sql))
                    continue;
                else
                {
                    if (!m_CurrentSearchCommunications.Contains(commu))
                        m_CurrentSearchCommunications.Add(commu);
                }

                var server = FrameworkWindowHolder.FrameworkWindow.ServerManager.TreeData.GetServerNodeByCommunication(commu);
                // The row limit is the server node's RecordMaxCount. It stays 0 when no server
                // node matches the connection.
                int recordMaxCounter = 0;
                if (server != null)
                    recordMaxCounter = server.UiServer.RecordMaxCount;
                //过滤sql
                int beginIndex = sql.IndexOf("Select", 0, StringComparison.OrdinalIgnoreCase);
                // Drops everything up to and including the first "Select" (case-insensitive) and
                // trims what follows. For "SELECT a FROM t" this leaves "a FROM t".
                sql = sql.Substring(beginIndex + 6).Trim();
                int topIndex = sql.IndexOf("top ", StringComparison.OrdinalIgnoreCase);
                int distinctIndex = sql.IndexOf("distinct ", StringComparison.OrdinalIgnoreCase);
                // With no leading top and no distinct, a limit is added: "a FROM t" with a limit
                // of 500 becomes "select   top 500 a FROM t". A leading "distinct " is cut and put
                // back as "select distinct  top 500 …" unless top already follows it. Any other
                // case, including text that already starts with top or contains distinct later on,
                // only gets "select " back.
                if (topIndex != 0 && distinctIndex == -1)
                    sql = sql.Insert(0, "select   top " + recordMaxCounter + " ");
                else if (topIndex != 0 && distinctIndex == 0)
                {
                    sql = sql.Substring(distinctIndex + 8).Trim();
                    topIndex = sql.IndexOf("top ", StringComparison.OrdinalIgnoreCase);
                    if (topIndex != 0)
                    {
                        sql = sql.Insert(0, "select distinct  top " + recordMaxCounter + " ");
                    }
                    else
                    {
                        sql = sql.Insert(0, "select distinct ");
                    }
                }
                else
                {
                    sql = sql.Insert(0, "select ");
                }
                // Marks a reply as pending so a second search cannot start while this one waits.
                // The first callback to run clears it again.
                m_isReturnReportData = true;
                var message = new UiMessageBag(UiMessageTypeEnum.SqlString.CommonDataSqlString, commu.TopLevelServerNO);
                message.MessageData.Add(sql);
                // One count per server request. Each server lowers it only on its last message,
                // when HasFollowMsg is false.
                Interlocked.Increment(ref serverCount);
                var tempCommu = commu;
                var tempMessage = message;
                commu.SendMessageBag(tempMessage, (comm, msgRnd, msgRst) =>
                {
                    // Runs once per reply message. A server can send several messages, and each
                    // successful one carries a DataTable at index 3 of MessageData.
                    m_isReturnReportData = false;
                    if (ResultCodeEnumJudgeHelper.IsSucceeded(msgRnd.Head.ErrorCode) && msgRnd.MessageData.Count >= 4)
                    {
                        DataTable dtTemp;
                        dynamic dynDataTabel = msgRnd.MessageData[3];
                        DataTable dataTable = dynDataTabel as DataTable;
                        if (dataTable != null)
                        {
                            // The subclass may reshape or filter each chunk per connection. A null
                            // result is skipped.
                            dtTemp = AnalysisData(dataTable, comm);
                            if (dtTemp != null)
                            {
                                if (dataSet.Tables.Count == 0)
                                {
                                    dataSet.Tables.Add(dtTemp);
                                }
                                else
                                {

                                    // The first chunk becomes table 0 and later chunks are loaded
                                    // into it through a reader, so all servers' rows end up in one
                                    // table.
                                    dataSet.Tables[0].Load(dtTemp.CreateDataReader());
                                }
                                if (dataSet.Tables[0].Rows.Count > 0)
                                {
                                    // The chunk is reported only once table 0 has rows. The
                                    // loading dialog then shows the row count of this chunk.
                                    OnReportDataProcessing(new ReportDataProcessingEventArgs(dtTemp));
                                }
                            }
                        }
                    }
                    else
                    {
                        errTipBuilder.Append(MakeErrorMsg(comm, msgRnd));
                    }

                    // Only the last message of a server ends its part. The cancel flag is checked
                    // after the decrement, so a cancelled search shows no popup and no error text.
                    if (!msgRnd.Head.HasFollowMsg)
                    {
                        Interlocked.Decrement(ref serverCount);
                        if (m_IsCancelSearching)
                            return;
                        // The server that finishes last opens the popup and raises ReportShowed.
                        // Errors gathered so far are shown by each server's last message when
                        // there are any.
                        if (serverCount == 0)
                        {
                            QuickSearchViewShow(dataSet);
                            OnReportShowed(new EventArgs());
                        }

                        if (errTipBuilder.Length > 0)
                            UiMessageBox.ShowDialog(errTipBuilder.ToString());
                    }
                }, null, 120000);
            }
            // Raises ReportShowed right away only when the map had no entries at all, so the
            // loading dialog does not stay open.
            if (sqlDic == null || sqlDic.Count == 0)
            {
                OnReportShowed(new EventArgs());
            }
        }
        //保存报表模板
        private void SaveReportTemplate(string folderName, string reportType, string reportKey, string reportName,
                string title, string description, string libraryName, string parentLibraryName, string templatePath)
        {
            // Adds a template entry to the workstation's CustomReport.xml and links its key under
            // the report type in ReportRelation.xml. Nothing is written unless ReportRelation.xml
            // already exists in the given folder.
            string cacheFilePath = string.Format(@"{0}\{1}\Report\", WelneTro.Services.UiServices.Path.CachePath, WelneTro.Services.UiServices.Path.WorkStationName);
            string customReportPath = string.Format(@"{0}CustomReport.xml", cacheFilePath);
            string reportRelationPath = WelneTro.Services.UiServices.Path.WorkStationConfigPath + @"\" + folderName + @"\ReportRelation.xml";
            if (File.Exists(reportRelationPath))
            {
                if (!Directory.Exists(cacheFilePath))
                {
                    Directory.CreateDirectory(cacheFilePath);
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                XmlNode node = null;
                if (File.Exists(customReportPath))
                {
                    // Attributes are reset to Normal before loading and saving, so a read-only
                    // flag on the file does not block the write.
                    File.SetAttributes(customReportPath, FileAttributes.Normal);
                    xmlDoc.Load(customReportPath);
                    node = xmlDoc.SelectSingleNode(@"/ReportButtons");
                }
                else
                {
                    // A new file gets an XML declaration and an empty ReportButtons root. An
                    // existing file without that root leaves node null, so no button is added, but
                    // the relation file is still updated.
                    XmlDeclaration xmldecl;
                    xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
                    node = xmlDoc.CreateNode("element", "ReportButtons", "");
                    xmlDoc.AppendChild(xmldecl);
                    xmlDoc.AppendChild(node);
                }
                if (node != null)
                {
                    XmlElement rootNode = xmlDoc.CreateElement("Button");
                    XmlElement childNode = xmlDoc.CreateElement("ReportKey");
                    childNode.InnerText = reportKey;
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("ReportName");
                    childNode.InnerText = reportName;
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("ImageURL");
                    // Every saved template gets the same fixed image name.
                    childNode.InnerText = "Theme.png";
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("Title");
                    childNode.InnerText = title;
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("Description");
                    childNode.InnerText = description;
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("LibraryName");
                    childNode.InnerText = libraryName;
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("ParentLibraryName");
                    childNode.InnerText = parentLibraryName;
                    rootNode.AppendChild(childNode);

                    childNode = xmlDoc.CreateElement("TemplatePath");
                    childNode.InnerText = templatePath;
                    rootNode.AppendChild(childNode);

                    node.AppendChild(rootNode);
                    xmlDoc.Save(customReportPath);
                }

                // The relation file is loaded again into a fresh document, separate from the
                // custom report document above.
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(reportRelationPath);
                node = null;
                foreach (XmlNode typeNode in xmlDoc.SelectNodes("/ReportRelation/ReportTypeKey"))
                {
                    // Finds the first ReportTypeKey whose value attribute equals the report type.
                    // Nodes without that attribute are skipped.
                    if (typeNode.Attributes["value"] != null && typeNode.Attributes["value"].Value == reportType)
                    {
                        node = typeNode;
                        break;
                    }
                }
                // A type seen for the first time gets a new ReportTypeKey under the document root.
                // Each save then adds one more ReportKey child, even when the same key is already
                // there.
                if (node == null)
                {
                    node = xmlDoc.CreateElement("ReportTypeKey");
                    XmlAttribute xmlAttr = xmlDoc.CreateAttribute("value");
                    xmlAttr.Value = reportType;
                    node.Attributes.Append(xmlAttr);
                    xmlDoc.DocumentElement.AppendChild(node);
                }
                XmlElement child = xmlDoc.CreateElement("ReportKey");
                child.InnerText = reportKey;
                node.AppendChild(child);
                File.SetAttributes(reportRelationPath, FileAttributes.Normal);
                xmlDoc.Save(reportRelationPath);
            }
        }
        /// <summary>
        /// Sets the loading dialog to its "loaded" text. Invoke runs the change on the dialog's own
        /// thread because this can be raised from a reply callback.
        /// </summary>
        void BaseReportWindow_ReportDataProcessed(object sender, EventArgs e)
        {
            if (m_welcomeDialog != null)
            {
                m_welcomeDialog.Dispatcher.Invoke(new Action(() =>
                {
                    m_welcomeDialog.InitStatusText = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.LoadedReportInfo", this);
                }));
            }
        }

        /// <summary>
        /// Stores the row count of the chunk just processed, not a running total, and shows it in
        /// the loading dialog's localized text.
        /// </summary>
        void BaseReportWindow_ReportDataProcessing(object sender, ReportDataProcessingEventArgs e)
        {
            if (e != null && e.ProcessingData != null)
            {
                var dt = e.ProcessingData;
                ReportDataRowCount = dt.Rows.Count;
                if (m_welcomeDialog != null)
                {
                    m_welcomeDialog.Dispatcher.Invoke(new Action(() =>
                    {
                        m_welcomeDialog.InitStatusText = string.Format(MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.LoadingRecord", this), ReportDataRowCount);
                    }));
                }
            }
        }
        public bool IsCheckMemoryResident
        {
            get
            {
                return m_isCheckMemoryResident;
            }
            set
            {
                m_isCheckMemoryResident = value;
            }
        }

        /// <summary>
        /// Joins the Ids of the given nodes with commas: nodes with Ids 3, 7 and 9 give "3,7,9". An
        /// empty list gives an empty string and a null list throws.
        /// </summary>
        protected string GetObjectsChecked(List<UiTreeDataNode> listDataNodes)
        {
            string strIds = string.Empty;
            foreach (var item in listDataNodes)
            {
                if (strIds.Length > 0)
                {
                    strIds += ",";
                }
                strIds += item.ObjectInfo.Id;
            }
            return strIds;
        }
        /// <summary>
        /// Closes the loading dialog. It first stops listening to the static close button, then
        /// waits in 10 ms steps, about one second at most, for the dialog to finish showing, so
        /// Close is not called on a window that is still opening.
        /// </summary>
        void BaseReportWindow_ReportShowed(object sender, EventArgs e)
        {
            WelcomeHasCloseButtonDialog.CloseButtonEvent -= new EventHandler(WelcomeHasCloseButtonDialog_CloseButtonEvent);
            TestHelper.WriteLog("BaseReportWindow_ReportShowed");
            int time = 0;
            do
            {
                if (m_welcomeDialog != null && m_welcomeDialog.IsShowFinished)
                {
                    break;
                }
                Thread.Sleep(10);
                time += 10;
            }
            while (time <= 1000);
            if (m_welcomeDialog != null)
            {

                // Clears the field inside the dispatched action, after Close, so a later
                // ReportShowing can store a new dialog.
                m_welcomeDialog.Dispatcher.Invoke(new Action(() =>
                {
                    m_welcomeDialog.InitStatusText = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.LoadedReportSuccess",this);
                    m_welcomeDialog.Close();
                    m_welcomeDialog = null;
                }));
            }
        }
        /// <summary>
        /// Resets the row count and asks for a loading dialog with the report title and the
        /// LoadingReport image. The dialog comes back through a callback, so m_welcomeDialog can
        /// still be null for a short time.
        /// </summary>
        void BaseReportWindow_ReportShowing(object sender, EventArgs e)
        {
            String path = UiServices.Path.ImagePath + "\\LoadingReport.jpg";
            ReportDataRowCount = 0;

            WelcomeDialog.CreateWelcomeDialog(delegate(WelcomeDialog welcomeDialog)
            {
                if (welcomeDialog != null)
                {
                    m_welcomeDialog = welcomeDialog as WelcomeHasCloseButtonDialog;
                    // CloseButtonEvent is static, so the handler is removed before it is added.
                    // This keeps one subscription per window even if the dialog is created again.
                    WelcomeHasCloseButtonDialog.CloseButtonEvent -= new EventHandler(WelcomeHasCloseButtonDialog_CloseButtonEvent);
                    WelcomeHasCloseButtonDialog.CloseButtonEvent += new EventHandler(WelcomeHasCloseButtonDialog_CloseButtonEvent);
                }
            }, ReportTitle, path, "WelcomeHasCloseButtonDialog", null);
        }
        /// <summary>
        /// Handles the loading dialog's close button. It unsubscribes, shows the cancel text,
        /// closes the dialog and sets the cancel flag, so replies still arriving are dropped after
        /// they are counted.
        /// </summary>
        void WelcomeHasCloseButtonDialog_CloseButtonEvent(object sender, EventArgs e)
        {
            WelcomeHasCloseButtonDialog.CloseButtonEvent -= WelcomeHasCloseButtonDialog_CloseButtonEvent;
            if (m_welcomeDialog != null)
            {
                m_welcomeDialog.Dispatcher.Invoke(new Action(() =>
                    {
                        m_welcomeDialog.InitStatusText = MultiLanguageHelper.GetMultiLanguage("BaseReportWindow.CancelOperating", this);
                        m_welcomeDialog.Close();
                        m_IsCancelSearching = true;
                    }));
            }
        }

        void m_welcomeDialog_Closed(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Row count of the last processed chunk. It is reset to 0 each time ReportShowing fires.
        /// </summary>
        protected int ReportDataRowCount
        {
            get;
            private set;
        }
        /// <summary>
        /// Title shown on the loading dialog. It is separate from GetReportTitle, which is used for
        /// log text.
        /// </summary>
        public string ReportTitle
        {
            get;
            set;
        }
        /// <summary>
        /// 是否显示另存为按钮,默认false
        /// </summary>
        public bool IsShowSaveAsButton
        {
            get
            {
                return isShowSaveAsButton;
            }
            set
            {
                isShowSaveAsButton = value;
            }
        }
        /// <summary>
        /// 是否显示快速查询按钮
        /// </summary>
        public bool IsShowQuickSearchButton
        {
            get
            {
                return m_isShowQuickSearchButton;
            }
            set
            {
                m_isShowQuickSearchButton = value;
            }
        }
        /// <summary>
        /// Chooses the time-span open dialog when a saved template is recorded.
        /// </summary>
        public bool IsSelectTimeSpan
        {
            get;
            set;
        }
        public DateTime StartTime
        {
            get;
            set;
        }
        public DateTime EndTime
        {
            get;
            set;
        }

        public string DateTimeFormat
        {
            get;
            set;
        }

        public event EventHandler<EventArgs> ReportShowing = null;
        protected void OnReportShowing(EventArgs e)
        {
            if (this.ReportShowing != null)
            {
                this.ReportShowing(this, e);
            }
        }
        public event EventHandler<EventArgs> ReportShowed = null;
        protected void OnReportShowed(EventArgs e)
        {
            if (this.ReportShowed != null)
            {
                this.ReportShowed(this, e);
            }
        }
        public event EventHandler<ReportDataProcessingEventArgs> ReportDataProcessing = null;
        protected void OnReportDataProcessing(ReportDataProcessingEventArgs e)
        {
            if (this.ReportDataProcessing != null)
            {
                this.ReportDataProcessing(this, e);
            }
        }
        public event EventHandler<EventArgs> ReportDataProcessed = null;
        protected void OnReportDataProcessed(EventArgs e)
        {
            if (this.ReportDataProcessed != null)
            {
                this.ReportDataProcessed(this, e);
            }
        }

        /// <summary>
        /// Static, so every subscriber hears about saves from any report window. The sender is the
        /// window that saved.
        /// </summary>
        public static event EventHandler<ReportDataSaveEventArgs> ReportTemplateSaveComplete = null;
        protected void OnReportTemplateSaveComplete(ReportDataSaveEventArgs e)
        {
            if (ReportTemplateSaveComplete != null)
            {
                ReportTemplateSaveComplete(this, e);
            }
        }

        /// <summary>
        /// Raised once per search after GenerateSqlRequest returns a non-null map and before
        /// MakeDataSet is called.
        /// </summary>
        public event EventHandler<EventArgs> ReportSearcheFinished = null;
        private void OnReportSearcheFinished(EventArgs e)
        {
            if (this.ReportSearcheFinished != null)
            {
                this.ReportSearcheFinished(this, e);
            }
        }

        /// <summary>
        /// Hook that returns one SQL string per connection. The null default ends a search before
        /// anything is shown.
        /// </summary>
        protected virtual Dictionary<UiServerTcpCommunication, string> GenerateSqlRequest()
        {
            return null; //生成sql语句
        }
        /// <summary>
        /// Hook for reshaping each reply chunk. The default returns the table unchanged.
        /// </summary>
        protected virtual DataTable AnalysisData(DataTable dataTable, UiServerTcpCommunication communication)
        { return dataTable; } //解析数据
        /// <summary>
        /// Hook that supplies the DataSet collecting all chunks. The null default ends a search
        /// early.
        /// </summary>
        protected virtual DataSet MakeDataSet()
        {
            return null;
        }
        /// <summary>
        /// Gives localized text for a reply whose error code counts as failed, and an empty string
        /// otherwise. The callbacks append it to the error text shown after each server's last
        /// message.
        /// </summary>
        protected virtual string MakeErrorMsg(UiServerTcpCommunication communicator, UiMessageBag rndMsg)
        {
            if (rndMsg != null && ResultCodeEnumJudgeHelper.IsFailed(rndMsg.Head.ErrorCode))
                return WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode);
            else
                return "";
        }
        /// <summary>
        /// Shows the error text after a localized "incorrect message" prefix. Blank text shows
        /// nothing.
        /// </summary>
        protected virtual void ShowReportViewError(string errorMsg)
        {
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.Services.GetText(ResponseError.msgErrIncorrectMessage) + ":" + errorMsg);
            }
        }
        /// <summary>
        /// Hook in which a subclass opens its report dialog for the merged data. Finished then
        /// finds that dialog by scanning the open windows.
        /// </summary>
        protected virtual void ShowReport(DataSet dataSet, out BasePopupDialog basePopupDialog)
        {
            basePopupDialog = null;
        }

        public virtual void ConditionDealWithDataMethod()
        {
        }


        /// <summary>
        /// Walks the logical tree below myVisual and stores a ReportingControl whose exact type
        /// matches, not a subclass. Later matches overwrite earlier ones. When nothing matches, the
        /// ref target keeps the value it had before.
        /// </summary>
        private void GetChildWindow(Visual myVisual, ref WelneTro.Reporting.ReportingControl reportControl)
        {
            foreach (object subElement in LogicalTreeHelper.GetChildren(myVisual))
            {
                if (subElement.GetType() == (typeof(WelneTro.Reporting.ReportingControl)))
                {
                    reportControl = subElement as WelneTro.Reporting.ReportingControl;
                }
                else
                {
                    Visual childVisual = subElement as Visual;
                    if (childVisual != null)
                    {
                        GetChildWindow(childVisual, ref reportControl);
                    }
                }
            }
        }
        /// <summary>
        /// Runs the main report search, with the same send, merge and count flow as the quick
        /// search. When the last server has answered, the subclass shows the report, and its
        /// ReportingControl is hooked so logging and closing follow the dialog. Any exception on
        /// this thread is logged and shown.
        /// </summary>
        public override void Finished(Action<bool> action)
        {
            try
            {
                // A new connection list for each search, so only connections used by this search
                // are kept in it.
                m_CurrentSearchCommunications = new List<WelneTro.UiMessage.UiServerTcpCommunication>();
                WelneTro.Reporting.ReportTitleHelper.s_informationCard = this.Tag;
                m_IsCancelSearching = false;
                var sqlDic = GenerateSqlRequest();
                if (sqlDic == null)
                    return;
                else
                {
                    OnReportSearcheFinished(new EventArgs());
                }

                DataSet dataSet = MakeDataSet();
                int serverCount = 0;
                // 收集返回报文中包含的错误信息
                StringBuilder errTipBuilder = new StringBuilder();
                if (dataSet == null)
                    return;
                else
                {
                    // Leaves while an earlier search still waits for a reply, after
                    // ReportSearcheFinished has already fired for this one.
                    if (m_isReturnReportData)
                    {
                        return;
                    }
                    OnReportShowing(new EventArgs());
                }
                foreach (var item in sqlDic)
                {
                    string sql = item.Value;
                    var commu = item.Key;


                    if (commu == null || string.IsNullOrEmpty(sql))
                        continue;
                    else
                    {
                        if (!m_CurrentSearchCommunications.Contains(commu))
                            m_CurrentSearchCommunications.Add(commu);
                    }

                    var server = FrameworkWindowHolder.FrameworkWindow.ServerManager.TreeData.GetServerNodeByCommunication(commu);
                    int recordMaxCounter = 0;
                    if (server != null)
                        recordMaxCounter = server.UiServer.RecordMaxCount;
                    //过滤sql
                    int beginIndex = sql.IndexOf("Select", 0, StringComparison.OrdinalIgnoreCase);
                    sql = sql.Substring(beginIndex + 6).Trim();
                    int topIndex = sql.IndexOf("top ", StringComparison.OrdinalIgnoreCase);
                    int distinctIndex = sql.IndexOf("distinct ", StringComparison.OrdinalIgnoreCase);
                    if (topIndex != 0 && distinctIndex == -1)
                        sql = sql.Insert(0, "select   top " + recordMaxCounter + " ");
                    else if (topIndex != 0 && distinctIndex == 0)
                    {
                        sql = sql.Substring(distinctIndex + 8).Trim();
                        topIndex = sql.IndexOf("top ", StringComparison.OrdinalIgnoreCase);
                        if (topIndex != 0)
                        {
                            sql = sql.Insert(0, "select distinct  top " + recordMaxCounter + " ");
                        }
                        else
                        {
                            sql = sql.Insert(0, "select distinct ");
                        }
                    }
                    else
                    {
                        sql = sql.Insert(0, "select ");
                    }
                    // The same flag as in the quick search, so one search path also blocks the
                    // other while it waits.
                    m_isReturnReportData = true;
                    var message = new UiMessageBag(UiMessageTypeEnum.SqlString.CommonDataSqlString, commu.TopLevelServerNO);
                    message.MessageData.Add(sql);
                    Interlocked.Increment(ref serverCount);
                    var tempCommu = commu;
                    var tempMessage = message;
                    commu.SendMessageBag(tempMessage, (comm, msgRnd, msgRst) =>
                    {
                        m_isReturnReportData = false;
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(msgRnd.Head.ErrorCode) && msgRnd.MessageData.Count >= 4)
                        {
                            // The table starts empty so that, if AnalysisData throws, an empty
                            // table is still merged and reported instead of a null.
                            DataTable dtTemp = new DataTable();
                            dynamic dynDataTabel = msgRnd.MessageData[3];

                            DataTable dataTable = dynDataTabel as DataTable;
                            if (dataTable != null)
                            {
                                try
                                {
                                    dtTemp = AnalysisData(dataTable, comm);
                                }
                                catch (Exception ex)
                                {
                                    TestHelper.WriteLog("AnalysisData:" + ex.Message + ex.StackTrace);
                                    ShowReportViewError(ex.Message);
                                }
                                if (dataSet.Tables.Count == 0)
                                {
                                    dataSet.Tables.Add(dtTemp);
                                }
                                else
                                {

                                    dataSet.Tables[0].Load(dtTemp.CreateDataReader());
                                }
                                // Unlike the quick search, every successful chunk raises
                                // ReportDataProcessing, even one with no rows.
                                OnReportDataProcessing(new ReportDataProcessingEventArgs(dtTemp));
                            }
                        }
                        else
                        {
                            errTipBuilder.Append(MakeErrorMsg(comm, msgRnd));
                        }

                        // As in the quick search, only a server's last message lowers the counter.
                        // The server that brings it to zero builds the report.
                        if (!msgRnd.Head.HasFollowMsg)
                        {
                            Interlocked.Decrement(ref serverCount);
                            if (m_IsCancelSearching)
                                return;
                            if (serverCount == 0)
                            {

                                // ReportDataProcessed updates the loading dialog before the
                                // subclass builds its report dialog.
                                List<BasePopupDialog> dialogList = new List<BasePopupDialog>();
                                BasePopupDialog dialog;
                                BasePopupDialog lastDialog = null;
                                OnReportDataProcessed(new EventArgs());

                                try
                                {
                                    ShowReport(dataSet, out dialog);
                                }
                                catch (Exception ex)
                                {
                                    TestHelper.WriteLog("ShowReport:" + ex.Message + ex.StackTrace);
                                    ShowReportViewError(ex.Message);
                                }
                                // Finds the dialog ShowReport opened by scanning all application
                                // windows. It also notes another BaseReportWindow of a different
                                // type, or any custom report window, including this one, for
                                // item_Closed to use later.
                                WindowCollection windowCollection = Application.Current.Windows;
                                TestHelper.WriteLog("窗体个数：" + windowCollection.Count);
                                foreach (var item1 in windowCollection)
                                {
                                    if (item1 is BasePopupDialog && !(item1 is BaseReportWindow))
                                    {
                                        dialogList.Add(item1 as BasePopupDialog);
                                    }
                                    if ((item1 is BaseReportWindow && item1.GetType() != this.GetType()) || (item1 is BaseReportWindow && item1 is BaseReportWindow && (item1 as BaseReportWindow).IsCustomReportWindow))
                                    {
                                        m_saveTimeSpanWindow = item1 as BaseReportWindow;
                                    }

                                }
                                // If exactly one popup dialog is open it is taken. Otherwise the
                                // first one owned by this window is taken.
                                if (dialogList.Count == 1)
                                {
                                    lastDialog = dialogList[0];
                                }
                                else
                                {
                                    foreach (var item1 in dialogList)
                                    {
                                        if (item1.Owner == this)
                                        {
                                            lastDialog = item1;
                                            break;
                                        }
                                    }
                                }
                                if (lastDialog != null)
                                {
                                    // With a ReportingControl found, ReportShowed is delayed until
                                    // the control raises ReportLoadedEvent. Without one,
                                    // ReportShowed is raised at once so the loading dialog closes.
                                    GetChildWindow(lastDialog, ref m_SearchReportControl);
                                    if (m_SearchReportControl != null)
                                    {
                                        // Removing before adding keeps each handler attached once,
                                        // even when the same control is found again in a later
                                        // search.
                                        m_SearchReportControl.ReportLoadedEvent -= new EventHandler<EventArgs>(reportControl_ReportLoadedEvent);
                                        m_SearchReportControl.ReportSaveAsEvent -= new EventHandler<Stimulsoft.Report.Events.StiExportEventArgs>(m_SearchReportControl_ReportSaveAsEvent);
                                        m_SearchReportControl.ReportPrintedEvent -= new EventHandler<EventArgs>(reportControl_ReportPrintedEvent);
                                        m_SearchReportControl.ReportLoadedEvent += new EventHandler<EventArgs>(reportControl_ReportLoadedEvent);
                                        m_SearchReportControl.ReportSaveAsEvent += new EventHandler<Stimulsoft.Report.Events.StiExportEventArgs>(m_SearchReportControl_ReportSaveAsEvent);
                                        m_SearchReportControl.ReportPrintedEvent += new EventHandler<EventArgs>(reportControl_ReportPrintedEvent);

                                        // The dialog's Closed event unhooks the control and closes
                                        // the related window.
                                        lastDialog.Closed += new EventHandler(item_Closed);

                                    }
                                    else
                                    {
                                        OnReportShowed(new EventArgs());
                                    }
                                }
                                else
                                {
                                    OnReportShowed(new EventArgs());
                                }
                            }

                            if (errTipBuilder.Length > 0)
                                UiMessageBox.ShowDialog(errTipBuilder.ToString());
                        }
                    }, null, 120000);
                }
                // No request was sent, so no callback will raise ReportShowed. It is raised here
                // instead.
                if (m_CurrentSearchCommunications.Count == 0)
                {
                    OnReportShowed(new EventArgs());
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("FinishWiard:" + ex.Message + ex.StackTrace);
                ShowReportViewError(ex.Message);
            }
        }

        /// <summary>
        /// Builds log text for an export from the report title and the export format. The row count
        /// is added only when StatReportRecord is not -1 and the table has rows. The work runs on
        /// the application dispatcher.
        /// </summary>
        void m_SearchReportControl_ReportSaveAsEvent(object sender, Stimulsoft.Report.Events.StiExportEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                WelneTro.Reporting.ReportingControl reportControl = sender as WelneTro.Reporting.ReportingControl;
                string reportTitle = GetReportTitle();
                string logStr = string.Format("导出[{0}]数据,导出格式为：{1}", reportTitle, e.ExportFormat);
                if (reportControl != null && reportControl.ReportDataTable != null && StatReportRecord() != -1)
                {
                    int count = reportControl.ReportDataTable.Rows.Count;
                    if (count > 0)
                    {
                        logStr += string.Format(",导出条数为:{0}", count);
                    }
                }
                WriteLog(logStr, 608);
            }));
        }

        /// <summary>
        /// Runs once per dialog because it unsubscribes itself. It unhooks the control and asks it
        /// to unregister its report events. If another report window was noted, this window closes
        /// when that window is a custom report window, and otherwise the noted window closes.
        /// </summary>
        void item_Closed(object sender, EventArgs e)
        {
            Window w = sender as Window;
            w.Closed -= new EventHandler(item_Closed);
            if (m_SearchReportControl != null)
            {
                m_SearchReportControl.ReportLoadedEvent -= new EventHandler<EventArgs>(reportControl_ReportLoadedEvent);
                m_SearchReportControl.ReportSaveAsEvent -= new EventHandler<Stimulsoft.Report.Events.StiExportEventArgs>(m_SearchReportControl_ReportSaveAsEvent);
                m_SearchReportControl.ReportPrintedEvent -= new EventHandler<EventArgs>(reportControl_ReportPrintedEvent);
                m_SearchReportControl.UnRegisterReportEvent();
                if (m_saveTimeSpanWindow != null)
                {
                    if (m_saveTimeSpanWindow.IsCustomReportWindow)
                    {
                        this.Close();
                    }
                    else
                    {
                        m_saveTimeSpanWindow.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Log text for a print of the report, with the row count added under the same conditions
        /// as for an export.
        /// </summary>
        void reportControl_ReportPrintedEvent(object sender, EventArgs e)
        {
            WelneTro.Reporting.ReportingControl reportControl = sender as WelneTro.Reporting.ReportingControl;
            string reportTitle = GetReportTitle();
            string logStr = string.Format("打印[{0}]数据", reportTitle);
            if (reportControl != null && reportControl.ReportDataTable != null && StatReportRecord() != -1)
            {
                int count = reportControl.ReportDataTable.Rows.Count;
                if (count > 0)
                {
                    logStr += string.Format("打印条数为:{0}", count);
                }
            }
            WriteLog(logStr, 624);
        }
        private void WriteLog(string logStr, int logType)
        {
            if (m_CurrentSearchCommunications != null)
            {
                foreach (var item in m_CurrentSearchCommunications)
                {
                    List<WriteLogStruct> list = new List<WriteLogStruct>();
                    list.Add(new WriteLogStruct(logStr, logType, -1, -1, -1));
                }
            }
        }
        /// <summary>
        /// The title comes from an InformationCard in Tag, or in the static card saved at search
        /// start when Tag is null, then from the window Title, then from the Tag's text. It falls
        /// back to an empty string.
        /// </summary>
        private string GetReportTitle()
        {
            string title = string.Empty;
            dynamic tempTag = this.Tag;
            if (tempTag == null)
            {
                tempTag = WelneTro.Reporting.ReportTitleHelper.s_informationCard;
            }
            var card = tempTag as SyvoRo.Windows.Controls.InformationCard;
            if (card != null)
            {
                title = card.Title;
            }
            else if (!string.IsNullOrEmpty(Title))
            {
                title = Title;
            }
            else if (tempTag != null)
            {
                title = tempTag.ToString();
            }
            return title;
        }

        /// <summary>
        /// Runs once per hookup because it unsubscribes itself. It logs the query with its record
        /// count when StatReportRecord is not -1, then raises ReportShowed, which closes the
        /// loading dialog.
        /// </summary>
        void reportControl_ReportLoadedEvent(object sender, EventArgs e)
        {
            m_SearchReportControl.ReportLoadedEvent -= new EventHandler<EventArgs>(reportControl_ReportLoadedEvent);
            string title = GetReportTitle();
            string logStr = string.Format("查询[{0}]报表数据", title);
            if (StatReportRecord() != -1)
            {
                logStr += string.Format(",查询的记录的条数为：{0}", StatReportRecord());
            }
            WriteLog(logStr, 640);
            OnReportShowed(new EventArgs());
        }
        /// <summary>
        /// Returns the card's LibraryName only when Tag is an InformationCard, and null otherwise.
        /// </summary>
        private string GetReportName()
        {
            dynamic tempTag = this.Tag;
            if (tempTag != null)
            {
                var card = tempTag as SyvoRo.Windows.Controls.InformationCard;
                if (card != null)
                {
                    return card.LibraryName;
                }
            }
            return null;
        }
        /// <summary>
        /// Reads OrderType elements from a saved file into CurrentOrderTypeList. If the file does
        /// not exist, the current list is returned unchanged and may be null.
        /// </summary>
        public List<KeyValuePair<string, bool>> LoadSavedCurrentOrderType(string filePath)
        {
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filePath);
                XmlElement rootElement = doc.DocumentElement;
                XmlNodeList elements = rootElement.GetElementsByTagName("OrderType");
                if (elements != null)
                {
                    CurrentOrderTypeList = new List<KeyValuePair<string, bool>>();
                    foreach (XmlNode node in elements)
                    {
                        // Attributes are read by position, not by name. The first is the column
                        // and the second is "1" for ascending or "0" for descending, so
                        // name="Time" with "0" gives ("Time", false).
                        string attrName = node.Attributes[0].Value;
                        bool isAscending = (bool)Convert.ToBoolean(Convert.ToInt32(node.Attributes[1].Value));
                        CurrentOrderTypeList.Add(new KeyValuePair<string, bool>(attrName, isAscending));
                    }
                }
            }
            return CurrentOrderTypeList;
        }

        /// <summary>
        /// Hook that writes the template file to filePath. The false default makes every Save As
        /// report a failure.
        /// </summary>
        protected virtual bool SaveAs(string filePath)
        {
            return false;
        }

        /// <summary>
        /// Hook that gives extra failure text for Save As. An empty result leaves out the reason
        /// part.
        /// </summary>
        protected virtual string SaveReportFaileReason()
        {
            return "";
        }

        public virtual void OpenReport(string filePath)
        {
        }

        /// <summary>
        /// Hook that returns the number of records in the report. -1 means unknown, and log text
        /// then leaves out the count.
        /// </summary>
        public virtual int StatReportRecord()
        {
            return -1;
        }

        public virtual void LoadReportTemplate(string filePath)
        {
        }

        /// <summary>
        /// Returns the connection's remote machine code string. A null connection throws.
        /// </summary>
        public string GetMachineCode(WelneTro.UiMessage.UiServerTcpCommunication communication)
        {
            return communication.RemoteStringMachineCode;
        }
    }
}
