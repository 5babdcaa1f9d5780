/*
 * Holds a report type as a plain pair of settable key and display-name strings, with no
 * validation; the constructor leaves both null.
 */
namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// 报表类型
    /// </summary>
    public class ReportType
    {
        private string typeKey;

        public string TypeKey
        {
            get { return typeKey; }
            set { typeKey = value; }
        }
        private string typeName;

        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        public ReportType()
        {

        }
    }
}
