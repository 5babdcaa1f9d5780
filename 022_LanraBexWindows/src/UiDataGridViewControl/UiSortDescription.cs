/*
 * Holds one sort key for MultiColumnSortCompare: the name of the property to read and its
 * direction.
 */
using System.ComponentModel;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class UiSortDescription
    {
        public UiSortDescription(string pathName, ListSortDirection listSortDirection)
        {
            PathName = pathName;
            Direction = listSortDirection;
        }
        public ListSortDirection Direction
        {
            get;
            set;
        }
        public string PathName
        {
            get;
            set;
        }
        /// <summary>
        /// Header is not read by the comparer; only PathName and Direction affect ordering.
        /// </summary>
        public string Header
        {
            get;
            set;
        }
    }
}
