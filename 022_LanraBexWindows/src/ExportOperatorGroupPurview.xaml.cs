/*
 * Popup dialog that previews a report of operator-group purview data. The constructor only stores
 * the caller's DataSet, and the report work is deferred to the Loaded event, where the view gets
 * its template, is bound to that DataSet and is previewed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using WelneTro.Reporting;
using System.Data;
using Stimulsoft.Report;

namespace LanraBex.Windows
{
    /// <summary>
    /// Interaction logic for ExportOperatorGroupPurview.xaml
    /// </summary>
    public partial class ExportOperatorGroupPurview : BasePopupDialog
    {
        private DataSet m_dsPurview = null;

        public ExportOperatorGroupPurview(DataSet dsOperterGroupPurview)
        {
            InitializeComponent();
            m_dsPurview = dsOperterGroupPurview;

            this.Loaded += new RoutedEventHandler(ExportOperatorGroupPurview_Loaded);
        }

        void ExportOperatorGroupPurview_Loaded(object sender, RoutedEventArgs e)
        {
            // The template is looked up beside the application, e.g. a base directory of C:\App\
            // gives C:\App\Reports\OperatorGroupPurview.mrt.
            string templateFilePath = System.AppDomain.CurrentDomain.BaseDirectory + @"Reports\OperatorGroupPurview.mrt";
            m_reportView.ReportTempltePath = templateFilePath;
            // The template path must be set before data is bound and the preview is run.
            m_reportView.SetReportRecordDataList(m_dsPurview);
            m_reportView.PreviewReport();
        }

    }
}
