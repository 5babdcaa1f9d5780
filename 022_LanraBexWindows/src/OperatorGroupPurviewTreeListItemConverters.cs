/*
 * Chooses a background brush for a tree list item from two facts: whether its node's index is even
 * or odd, and whether the PurviewRecord in the node's Tag has children. The single-value Convert
 * uses fixed colors. The multi-value Convert instead reads four brushes from the
 * OperatorGroupPurviewControl passed as the second value, so the control decides the colors. Both
 * fall back to the system active border brush when the input is not a node tagged with a
 * PurviewRecord.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Data;


using MAXControls;


namespace LanraBex.Windows
{
    /// <summary>
    /// 操作员组结构树中的样式转化器
    /// </summary>
    public class OperatorGroupPurviewTreeListItemConverters :IMultiValueConverter
    {
        #region IMultiValueConverter 成员
        /// <summary>
        /// Even-index nodes get red if they have children and yellow if not; odd-index nodes get
        /// blue or green, so index 3 without children yields green.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TreeNode)
            {
                SolidColorBrush brushColor1 = null;

                TreeNode treeNode = value as TreeNode;
                PurviewRecord record = null;
                if (treeNode != null)
                {
                    record = treeNode.Tag as PurviewRecord;
                    if (record != null)
                    {
                        if (treeNode.Index % 2 == 0)
                        {
                            if (record.HasChilren)
                            {
                                brushColor1 = new SolidColorBrush(Colors.Red);
                            }
                            else
                            {
                                brushColor1 = new SolidColorBrush(Colors.Yellow);
                            }
                        }
                        else
                        {
                            if (record.HasChilren)
                            {
                                brushColor1 = new SolidColorBrush(Colors.Blue);
                            }
                            else
                            {
                                brushColor1 = new SolidColorBrush(Colors.Green);
                            }
                        }

                        return brushColor1;

                    }


                }
            }

            // Reached when value is not a TreeNode or its Tag is not a PurviewRecord.
            return SystemColors.ActiveBorderBrush;

        }

        /// <summary>
        /// Returning UnsetValue tells the binding that there is no source value to write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
        /// <summary>
        /// The binding must supply the node first and the owning control second, because the code
        /// reads them by position.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] is TreeNode && values[1] is OperatorGroupPurviewControl)
            {

                Brush brushColor1 = null;

                OperatorGroupPurviewControl parentsWd = values[1] as OperatorGroupPurviewControl;
                TreeNode treeNode = values[0] as TreeNode;
                PurviewRecord record = null;
                if (treeNode != null)
                {
                    record = treeNode.Tag as PurviewRecord;
                    if (record != null)
                    {
                        // Index 4 with children takes MainEvenBackground, and index 5 without
                        // children takes SubOddBackground.
                        if (treeNode.Index % 2 == 0)
                        {
                            if (record.HasChilren)
                            {
                                brushColor1 = parentsWd.MainEvenBackground;
                            }
                            else
                            {
                                brushColor1 = parentsWd.SubEvenBackground;
                            }
                        }
                        else
                        {
                            if (record.HasChilren)
                            {
                                brushColor1 = parentsWd.MainOddBackground;
                            }
                            else
                            {
                                brushColor1 = parentsWd.SubOddBackground;
                            }
                        }

                        // Returns the control's property value as it is, with no fallback if that
                        // brush is null.
                        return brushColor1;

                    }
                }
            }

            // Reached when the values are not a node and a control in that order, or when the
            // node's Tag is not a PurviewRecord.
            return SystemColors.ActiveBorderBrush;

        }

        /// <summary>
        /// Returning null means no values are converted back to the sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
