/*
 * Picks a row background for tree nodes whose Tag is a Purview, based on whether the node's Index
 * is even or odd and whether HasChilren is set. The single-value Convert uses fixed colours. The
 * multi-value Convert takes the four brushes from a SecurityBaseControl passed as the second
 * value. Any other input falls back to SystemColors.ActiveBorderBrush. Neither overload converts
 * back.
 */
using System;
using LanraBex;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace LanraBex.Windows
{
    /// <summary>
    /// 背景颜色转换器
    /// </summary>
    public class TreeListItemBackgroundConverter : IMultiValueConverter
    {


        #region IMultiValueConverter Members

        /// <summary>
        /// A single-value overload with hard-coded colours. For example, Index 4 with children
        /// gives red, and Index 3 without children gives green.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is MAXControls.TreeNode)
            {
                SolidColorBrush sc = null;
                MAXControls.TreeNode node = value as MAXControls.TreeNode;
                Purview p = null;
                if (node != null)
                {
                    p = node.Tag as Purview;
                    if (p != null)
                    {
                        // Index 0 counts as even, so the first row takes the even colours.
                        if (node.Index % 2 == 0)  //偶数的时候
                        {
                            if (p.HasChilren)//有孩子节点
                            {
                                sc=new SolidColorBrush(Colors.Red);

                            }
                            else
                            {
                                sc = new SolidColorBrush(Colors.Yellow);
                            }

                        }
                        else //奇数的时候
                        {
                            if (p.HasChilren)//有孩子节点
                            {
                                sc = new SolidColorBrush(Colors.Blue);

                            }
                            else
                            {
                                sc = new SolidColorBrush(Colors.Green);
                            }
                           
                        }
                        return sc; 
                    }
                    
                }

            }
            // Reached when the value is not a TreeNode or its Tag is not a Purview.
            return SystemColors.ActiveBorderBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                // UnsetValue tells the binding that no value flows back to the source.
                return DependencyProperty.UnsetValue;
        }

        #endregion

        #region IMultiValueConverter Members

        /// <summary>
        /// Expects at least two values: the TreeNode first and the SecurityBaseControl that owns
        /// the brushes second.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both type checks must pass; otherwise the fallback brush is returned.
            if (values[0] is MAXControls.TreeNode && values[1] is SecurityBaseControl)
            {
                Brush bh=null;
                SecurityBaseControl scBC = values[1] as SecurityBaseControl;

                MAXControls.TreeNode node = values[0] as MAXControls.TreeNode;
                Purview p = null;
                if (node != null)
                {
                    p = node.Tag as Purview;
                    if (p != null)
                    {
                        if (node.Index % 2 == 0)  //偶数的时候
                        {
                            if (p.HasChilren)//有孩子节点
                            {
                                bh = scBC.MainEvenBackground;
                                
                            }
                            else
                            {
                                bh = scBC.SubEvenBackground;
                            }

                        }
                        else //奇数的时候
                        {
                            if (p.HasChilren)//有孩子节点
                            {
                                bh = scBC.MainOddBackground;

                            }
                            else
                            {
                                bh = scBC.SubOddBackground;
                            }
                           
                        }
                        // For example, Index 5 without children returns SubOddBackground, and
                        // Index 2 with children returns MainEvenBackground.
                        return bh; 
                    }
                    
                }

            }
            return SystemColors.ActiveBorderBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning null means no values are pushed back to the binding sources.
            return null;
        }

        #endregion

    }
}
