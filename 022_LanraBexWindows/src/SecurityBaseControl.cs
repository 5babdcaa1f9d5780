/*
 * User control that shows a permission tree (_tree) whose rows are Purview items of a
 * SecurityBaseModel, with each row holding a list of permission values. Five brush dependency
 * properties hold the row striping and hover colours, and the constructor fills them with
 * defaults. Callers add columns at runtime with AddColumn and AddTextBlockColumn, which build cell
 * templates in code that bind to entries of each row's PurviewValueList. QuickSet and the three
 * click handlers write to the first permission value (index 0) across the model. The column
 * methods need _tree.View to be a GridView and can only run after the constructor has loaded the
 * XAML parts.
 */
using System;
using System.Windows.Controls;
using MAXControls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using WelneTro.Common;
using System.Windows.Interop;
using LanraBex.Helper;
using WelneTro.TreeView;
using WelneTro.Services;
using LanraBex.DeviceAPI;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    public partial class SecurityBaseControl : UserControl
    {
        #region 属性定义
        /// <summary>
        /// These properties are registered without default metadata, so they are null until Init
        /// assigns the starting brushes in the constructor.
        /// </summary>
        public static readonly DependencyProperty MainOddBackgroundProperty = DependencyProperty.Register("MainOddBackground", typeof(Brush), typeof(SecurityBaseControl));
        public static readonly DependencyProperty MainEvenBackgroundProperty = DependencyProperty.Register("MainEvenBackground", typeof(Brush), typeof(SecurityBaseControl));
        public static readonly DependencyProperty SubOddBackgroundProperty = DependencyProperty.Register("SubOddBackground", typeof(Brush), typeof(SecurityBaseControl));
        public static readonly DependencyProperty SubEvenBackgroundProperty = DependencyProperty.Register("SubEvenBackground", typeof(Brush), typeof(SecurityBaseControl));
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(SecurityBaseControl));
        #endregion


        public SecurityBaseControl()
        {
            // InitializeComponent must run first because it creates _tree and the Resources
            // dictionary that the column methods read.
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            // Both main row brushes are the same grey, so main rows do not visibly alternate,
            // while sub rows alternate between the two blues set below.
            this.MainOddBackground = new SolidColorBrush(Color.FromArgb(255, 239, 239, 239));
            this.SubOddBackground = new SolidColorBrush(Color.FromArgb(255, 119, 187, 255));
            this.MainEvenBackground = new SolidColorBrush(Color.FromArgb(255, 239, 239, 239));
            this.SubEvenBackground = new SolidColorBrush(Color.FromArgb(255, 193, 224, 255));
            Color gradientActiveColor = Color.FromArgb(255, 249, 158, 6);
            LinearGradientBrush gradient = new LinearGradientBrush();
            // Start and end share x = 0.5, so the gradient runs vertically from white at the top
            // to orange at the bottom.
            gradient.StartPoint = new Point(0.5, 0);
            gradient.EndPoint = new Point(0.5, 1);
            gradient.GradientStops.Add(new GradientStop(Colors.White, 0.0));
            gradient.GradientStops.Add(new GradientStop(gradientActiveColor, 1.0));

            this.MouseOverBackground = gradient;
        }

        #region 属性相关
        /// <summary>
        /// 主奇数行背景色
        /// </summary>
        public Brush MainOddBackground
        {
            get { return (Brush)this.GetValue(MainOddBackgroundProperty); }
            set { this.SetValue(MainOddBackgroundProperty, value); }
        }
        /// <summary>
        /// 主偶数行背景色
        /// </summary>
        public Brush MainEvenBackground
        {
            get { return (Brush)this.GetValue(MainEvenBackgroundProperty); }
            set { this.SetValue(MainEvenBackgroundProperty, value); }
        }
        /// <summary>
        /// 子奇数行背景色
        /// </summary>
        public Brush SubOddBackground
        {
            get { return (Brush)this.GetValue(SubOddBackgroundProperty); }
            set { this.SetValue(SubOddBackgroundProperty, value); }
        }
        /// <summary>
        /// 子偶数行背景色
        /// </summary>
        public Brush SubEvenBackground
        {
            get { return (Brush)this.GetValue(SubEvenBackgroundProperty); }
            set { this.SetValue(SubEvenBackgroundProperty, value); }
        }
        /// <summary>
        /// 鼠标经过背景色
        /// </summary>
        public Brush MouseOverBackground
        {
            get { return (Brush)this.GetValue(MouseOverBackgroundProperty); }
            set { this.SetValue(MouseOverBackgroundProperty, value); }
        }
        #endregion

        /// <summary>
        /// 添加列
        /// </summary>
        /// <param name="header">列头</param>
        /// <param name="width">列宽度</param>
        /// <param name="purviewValueIndex">权限值索引,暂支持1个列字段</param>
        /// <param name="isUseStyle"></param>
        public void AddColumn(Object header, double width, Int32 purviewValueIndex, Boolean isUseStyle)
        {
            #region Add Code

            //创建一个新的GridViewColumn
            GridViewColumn gridViewColumn = new GridViewColumn();
            //为GridViewColumn的Header属性设置属性
            gridViewColumn.Header = header;
            //为GridViewColumn的Width属性设置属性
            gridViewColumn.Width = width;
            //创建单元格
            Binding binding = null;
            // Each cell is a Grid holding a centred horizontal StackPanel with a label and a
            // CheckBox, and the row's Purview item is the DataContext that every binding below
            // resolves against.
            DataTemplate dataTemplate = new DataTemplate();

            System.Windows.FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            System.Windows.FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            stackPanel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            stackPanel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            stackPanel.SetValue(Grid.ColumnProperty, 0);
            stackPanel.SetValue(Grid.RowProperty, 0);
            stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            grid.AppendChild(stackPanel);

            FrameworkElementFactory factoryTextBlock = new FrameworkElementFactory(typeof(TextBlock));
            // The label text is looked up once, when the column is created, and set as a fixed
            // value on every cell of the column.
            factoryTextBlock.SetValue(TextBlock.TextProperty, MultiLanguageHelper.GetMultiLanguage("SecurityBaseControl.SelectAll", this));

            // Each row's FullSelectTextVisibility property decides whether the label is shown for
            // that row.
            binding = new Binding("FullSelectTextVisibility");
            factoryTextBlock.SetBinding(TextBlock.VisibilityProperty, binding);

            stackPanel.AppendChild(factoryTextBlock);

            FrameworkElementFactory factoryCheckBox = new FrameworkElementFactory(typeof(CheckBox));
            factoryCheckBox.SetValue(CheckBox.MarginProperty, new Thickness(10, 0, 0, 0));

            //第i个权限值数据
            binding = new Binding(String.Format("PurviewValueList[{0}].Value", purviewValueIndex));
            // For example, purviewValueIndex 2 gives the path "PurviewValueList[2].Value".
            // IsChecked binds two-way by default, so a click writes back into that value. An index
            // beyond a row's list leaves the binding unresolved instead of throwing.
            factoryCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding(String.Format("PurviewValueList[{0}].IsEnable", purviewValueIndex));
            // A separate per-value IsEnable flag lets individual cells be locked while the rest of
            // the row stays editable.
            factoryCheckBox.SetBinding(CheckBox.IsEnabledProperty, binding);

            if (isUseStyle)
            {
                Style checkBoxStyle = this.Resources["checkStyle"] as Style;
                if (checkBoxStyle != null)
                {
                    factoryCheckBox.SetValue(CheckBox.StyleProperty, checkBoxStyle);
                }
            }

            // Rows whose HasChilren is true get a three-state box, so a parent row can show null
            // as well as true and false.
            binding = new Binding("HasChilren");
            factoryCheckBox.SetBinding(CheckBox.IsThreeStateProperty, binding);

            stackPanel.AppendChild(factoryCheckBox);

            dataTemplate.VisualTree = grid;

            gridViewColumn.CellTemplate = dataTemplate;

            // If View is not a GridView, the as-cast yields null and the Add call throws
            // NullReferenceException.
            GridView gridView = _tree.View as GridView;
            gridView.Columns.Add(gridViewColumn);

            #endregion
        }


        /// <summary>
        /// 快速设置指定权限的值
        /// </summary>
        /// <param name="pvid">PVID</param>
        /// <param name="value"></param>
        public void QuickSet(Int32 pvid, Boolean? value)
        {
            // Only two levels are walked: the top-level purviews themselves are never matched,
            // only their direct children. Every child with a matching PVID is updated, so
            // duplicates all receive the value. If the model is not a SecurityBaseModel, nothing
            // happens.
            SecurityBaseModel model = _tree.Model as SecurityBaseModel;
            if (model != null)
            {
                foreach (Purview p in model.PurviewList)
                {
                    foreach (Purview t in p.PurviewList)
                    {
                        if (t.PVID == pvid)
                        {
                            t.PurviewValueList[0].Value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 添加纯文字描述列
        /// </summary>
        /// <param name="header">列头</param>
        /// <param name="width">列宽度</param>
        public void AddTextBlockColumn(Object header, double width)
        {
            #region Add Code

            //创建一个新的GridViewColumn
            GridViewColumn gridViewColumn = new GridViewColumn();
            //为GridViewColumn的Header属性设置属性
            gridViewColumn.Header = header;
            //为GridViewColumn的Width属性设置属性
            gridViewColumn.Width = width;
            //创建单元格
            Binding binding = null;
            DataTemplate dataTemplate = new DataTemplate();

            System.Windows.FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            System.Windows.FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            stackPanel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            stackPanel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            stackPanel.SetValue(Grid.ColumnProperty, 0);
            stackPanel.SetValue(Grid.RowProperty, 0);
            stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            grid.AppendChild(stackPanel);

            FrameworkElementFactory factoryTextBlock = new FrameworkElementFactory(typeof(TextBlock));
            // The text sits 10 pixels from the left, aligned with the checkbox margin used in
            // AddColumn.
            factoryTextBlock.SetValue(TextBlock.MarginProperty, new Thickness(10, 0, 0, 0));
            //第1个权限值的描述
            binding = new Binding(String.Format("PurviewValueList[0].Description"));
            // The text always comes from the first permission value, index 0, whatever index the
            // checkbox columns use.
            factoryTextBlock.SetValue(TextBlock.TextProperty, binding);

            stackPanel.AppendChild(factoryTextBlock);

            dataTemplate.VisualTree = grid;
            gridViewColumn.CellTemplate = dataTemplate;
            GridView gridView = _tree.View as GridView;
            gridView.Columns.Add(gridViewColumn);

            #endregion
        }

        /// <summary>
        /// Sets index 0 to true on top-level purviews only; this method does not touch their
        /// children directly.
        /// </summary>
        private void m_selectAll_Click(object sender, RoutedEventArgs e)
        {
            SecurityBaseModel model = _tree.Model as SecurityBaseModel;
            if (model!=null)
            {
                foreach (Purview p in model.PurviewList)
                {
                    p.PurviewValueList[0].Value = true;
                }
            }
        }

        /// <summary>
        /// Inverts index 0 on the second-level purviews only. Because the test is "!= true", null
        /// and false both become true and only true becomes false; for example, true, null and
        /// false become false, true and true.
        /// </summary>
        private void m_antiselectAll_Click(object sender, RoutedEventArgs e)
        {
            SecurityBaseModel model = _tree.Model as SecurityBaseModel;
            if (model != null)
            {
                foreach (Purview p in model.PurviewList)
                {
                    foreach (Purview pp in p.PurviewList)
                    {
                        pp.PurviewValueList[0].Value = pp.PurviewValueList[0].Value != true ? true : false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears index 0 to false on the top-level purviews only, mirroring m_selectAll_Click.
        /// </summary>
        private void m_unselect_Click(object sender, RoutedEventArgs e)
        {
            SecurityBaseModel model = _tree.Model as SecurityBaseModel;
            if (model != null)
            {
                foreach (Purview p in model.PurviewList)
                {
                    p.PurviewValueList[0].Value = false;
                }
            }
        }
    }
}
