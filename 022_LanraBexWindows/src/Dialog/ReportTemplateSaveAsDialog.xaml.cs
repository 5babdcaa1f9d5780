/*
 * Save-as dialog that collects a template name, description and report type. The constructor sets
 * a localized header and fills ReportTypeList from ReportTypes.xml in the workstation config
 * folder. The OK handler requires a selected type and a non-blank name. It then copies the
 * selected type's key into CurrentReportTypeKey and closes with OK, leaving TemplateName,
 * TemplateDesc and that key on the dialog. TemplateDesc is never checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
using System.Xml;
using System.IO;
using WelneTro.Services;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// ReportTemplateSaveAsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ReportTemplateSaveAsDialog : BasePopupDialog
    {
        #region 依赖属性

        #region 当前编辑的模板的名称
        public string TemplateName
        {
            get { return (string)GetValue(TemplateNameProperty); }
            set { SetValue(TemplateNameProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, so the blank-name check in btnOK_Click sees "" rather than
        /// null before any input.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty =
            DependencyProperty.Register("TemplateName", typeof(string), typeof(ReportTemplateSaveAsDialog), new UIPropertyMetadata(""));
        #endregion

        #region 当前编辑的模板的描述
        public string TemplateDesc
        {
            get { return (string)GetValue(TemplateDescProperty); }
            set { SetValue(TemplateDescProperty, value); }
        }

        public static readonly DependencyProperty TemplateDescProperty =
            DependencyProperty.Register("TemplateDesc", typeof(string), typeof(ReportTemplateSaveAsDialog), new UIPropertyMetadata(""));
        #endregion

        #region 报表类型的列表
        public List<ReportType> ReportTypeList
        {
            get { return (List<ReportType>)GetValue(ReportTypeListProperty); }
            set { SetValue(ReportTypeListProperty, value); }
        }

        /// <summary>
        /// Stays the empty metadata default when ReportTypes.xml is missing, because
        /// GetAllReportType assigns a new list only after finding the file.
        /// </summary>
        public static readonly DependencyProperty ReportTypeListProperty =
            DependencyProperty.Register("ReportTypeList", typeof(List<ReportType>), typeof(ReportTemplateSaveAsDialog), new UIPropertyMetadata(new List<ReportType>()));
        #endregion

        #region 当前选中报表类别的key值
        /// <summary>
        /// A plain field, not a dependency property. It is set only on a valid OK, so it keeps ""
        /// after Cancel.
        /// </summary>
        public string CurrentReportTypeKey = "";
        #endregion

        #endregion

        public ReportTemplateSaveAsDialog()
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("ReportTemplateSaveAsDialog.ReportTemplateSaveAs", this);
            // Runs after InitializeComponent, loading the report types once per dialog instance.
            GetAllReportType();
        }

        #region 通过配置文件获取所有的报表类型
        private void GetAllReportType()
        {
            try
            {
                // Built as config path, then "\", then s_ReportFolderName, then
                // "\ReportTypes.xml".
                string reportTypePath = WelneTro.Services.UiServices.Path.WorkStationConfigPath + @"\" + BaseReportWindow.s_ReportFolderName + @"\ReportTypes.xml";
                if (File.Exists(reportTypePath))
                {
                    this.ReportTypeList = new List<ReportType>();
                    System.Xml.XmlDocument xmlDoc = new XmlDocument();
                    // With a null resolver, Load does not fetch external resources such as DTDs
                    // referenced by the file.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(reportTypePath);
                    // Matches ReportType elements at any depth in the document, not only direct
                    // children of the root.
                    XmlNodeList ReportTypeNodeList = xmlDoc.GetElementsByTagName("ReportType");
                    if (ReportTypeNodeList != null && ReportTypeNodeList.Count > 0)
                    {
                        foreach (XmlNode node in ReportTypeNodeList)
                        {
                            XmlElement ReportTypeElement = (XmlElement)node;
                            // Takes the first matching descendant. A ReportType missing TypeKey or
                            // TypeName throws, and the empty catch ends loading, keeping the types
                            // already added.
                            string typeKey = ReportTypeElement.GetElementsByTagName("TypeKey")[0].InnerText;
                            // The TypeName text is used as a lookup key for the localized display
                            // name.
                            string typeName = MultiLanguageHelper.GetMultiLanguage(ReportTypeElement.GetElementsByTagName("TypeName")[0].InnerText);
                            ReportType rt = new ReportType();
                            rt.TypeKey = typeKey;
                            rt.TypeName = typeName;
                            this.ReportTypeList.Add(rt);
                        }
                    }

                }
            }
            catch
            {

            }


        }
        #endregion
        #region 按钮事件
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The type check comes first, so when both the type and the name are missing, only the
            // type prompt appears.
            if (cmbReportType.SelectedItem == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ReportTemplateSaveAsDialog.PlsSelectReportType", this));
                return;
            }
            if (string.IsNullOrWhiteSpace(TemplateName))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ReportTemplateSaveAsDialog.PlsInputReportTemplateName", this));
                return;
            }
            ReportType item = cmbReportType.SelectedItem as ReportType;
            // If the selected item is not a ReportType, nothing is set and the dialog stays open.
            if (item != null)
            {
                CurrentReportTypeKey = item.TypeKey;
                DialogResult = global::LanraBex.Windows.DialogResult.OK;
            }
            
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching CurrentReportTypeKey or the entered values.
            DialogResult = global::LanraBex.Windows.DialogResult.Cancel;
        } 
        #endregion
    }
}
