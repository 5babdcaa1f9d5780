/*
 * Orders two items of a UiDataGridView by the grid's sort descriptions, reading each named
 * property by reflection. The public Compare handles null items and sets the order of keys, and
 * the private overload compares one property in one direction. Null items always sort first, while
 * null property values sort first when ascending and last when descending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class MultiColumnSortCompare : IComparer
    {
        public UiDataGridView DataGridView { get; private set; }
        public MultiColumnSortCompare(UiDataGridView dataGridView)
        {
            DataGridView = dataGridView;
        }
        public int Compare(object x, object y)
        {
            UiDataGridView dataGridView = DataGridView;
            // With no grid or no ItemsSource every pair counts as equal.
            if (dataGridView == null || dataGridView.ItemsSource == null ||
                (x == null && y == null))
            {
                return 0;
            }
            else if (x == null)
            {
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }
            List<UiSortDescription> sortDescriptionList = dataGridView.SortDescriptionList;

            if (sortDescriptionList == null)
            {
                return 0;
            }
            int result = 0;
            if (sortDescriptionList.Count > 0)
            {                
                // The list is walked from its end, so the last description is the primary key and
                // earlier ones only break ties; e.g. with [Name ascending, Age descending], ages
                // 30 and 25 give CompareTo 1, negated to -1, so the 30 item comes first and Name
                // is consulted only when ages match.
                for (int i = sortDescriptionList.Count-1; i >=0; i--)
                {
                    UiSortDescription uiSortDescription = sortDescriptionList[i];
                    result = Compare(x, y, uiSortDescription);
                    if (result != 0)
                    {
                        break;
                    }
                }
            }
            else if (x is IComparable && y is IComparable)
            {
                result = (x as IComparable).CompareTo(y);
            }
            return result;
        }
        /// <summary>
        /// A null description or an empty PathName yields 0, so such an entry never decides the
        /// order.
        /// </summary>
        private int Compare(object x, object y,UiSortDescription uiSortDescription)
        {
            int result = 0;
            if (x != null && y != null && uiSortDescription != null)
            {
                string pathName = uiSortDescription.PathName;
                if (!string.IsNullOrEmpty(pathName))
                {
                    Type xType = x.GetType();
                    Type yType = y.GetType();
                    // Both items must resolve to the same declared property, so items of unrelated
                    // types, or a path missing on either, throw instead of comparing.
                    PropertyInfo xPropertyInfo = xType.GetProperty(pathName);
                    PropertyInfo yPropertyInfo = yType.GetProperty(pathName);

                    // A matching metadata token and module mean both PropertyInfo objects describe
                    // the same declaration, so subclasses that share an inherited property still
                    // compare.
                    if (xPropertyInfo != null && yPropertyInfo != null &&
                        xPropertyInfo.MetadataToken == yPropertyInfo.MetadataToken &&
                        xPropertyInfo.Module == yPropertyInfo.Module)
                    {
                        object xValue = xPropertyInfo.GetValue(x, null);
                        object yValue = yPropertyInfo.GetValue(y, null);
                        if (xValue == null && yValue == null)
                        {
                            result = 0;
                        }
                        else if (xValue == null)
                        {
                            result = (uiSortDescription.Direction == ListSortDirection.Ascending) ? -1 : 1;
                        }
                        else if (yValue == null)
                        {
                            result = (uiSortDescription.Direction == ListSortDirection.Ascending) ? 1 : -1;
                        }
                        else if (xValue is IComparable && yValue is IComparable)
                        {
                            // This is a reference check, so it only catches the very same object;
                            // equal boxed values still reach CompareTo.
                            if (xValue == yValue)
                            {
                                result = 0;
                            }
                            else
                            {
                                IComparable comparable = (xValue as IComparable);
                                result = comparable.CompareTo(yValue);
                                if (uiSortDescription.Direction == ListSortDirection.Descending)
                                {
                                    result *= -1;
                                }
                            }                  
                        }
                        else
                        {
                            // Reached when either value lacks IComparable, even if the other one
                            // has it.
                            throw new Exception("属性值没有实现IComparable");
                        }


                    }
                    else
                    {
                        throw new Exception("不同类型的属性不可以比较");
                    }

                }
            }

            return result;
        }
    }
}
