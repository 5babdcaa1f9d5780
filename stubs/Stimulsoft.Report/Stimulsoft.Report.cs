// Stand-in for the Stimulsoft Reports engine (Stimulsoft.Report, Stimulsoft.Base), a commercial
// report designer and renderer with no served package. Only the members 022 LanraBex.Windows
// calls through WelneTro.Reporting; the report objects hold the values given to them and render
// nothing: an exported document is empty.
using System;
using System.IO;

namespace Stimulsoft.Report
{
    public enum StiExportFormat { None, Pdf, Excel, Word2007, Csv }

    public class StiReport
    {
        /// <summary>
        /// There is no renderer: nothing is written to the stream.
        /// </summary>
        public void ExportDocument(StiExportFormat format, Stream stream) { }
    }
}

namespace Stimulsoft.Report.Events
{
    public class StiExportEventArgs : EventArgs
    {
        public StiExportFormat ExportFormat { get; set; }
    }
}

namespace Stimulsoft.Report.Components
{
    public enum StiDockStyle { None, Left, Right, Top, Bottom, Fill }

    public class StiComponent
    {
        public string Name { get; set; }
        public object TagValue { get; set; }
    }
}

namespace Stimulsoft.Report.Chart
{
    public enum StiLablePosition { None, Center, Inside, Outside, OutInColumn }

    public class StiChart : Stimulsoft.Report.Components.StiComponent { }
}

namespace Stimulsoft.Base.Drawing
{
    public enum StiPenStyle { Solid, Dash, DashDot, DashDotDot, Dot, Double, None }
}
