/*
 * Edits one IO linkage rule. The rule has trigger conditions on input points (DI or AI), shown in
 * an editable grid. It also has the output point to drive, its output value, a delay and an enable
 * flag, all exposed as dependency properties. The constructor builds the selectable point lists
 * through Init before anything else, so SetLinkageConditionInfoList, which looks points up in
 * PointList, works only after construction. Callers load rows with SetLinkageConditionInfoList,
 * the user edits, adds, deletes or copy-pastes rows, and the OK handler validates every value
 * before closing with OK; GetLinkageConditionInfoList then returns the edited rows.
 */
using MAXControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;
using WelneTro.DeviceManagerTool.Common;

using IOType = WelneTro.DeviceManagerTool.Common.IOPointTypeEnum;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// SetIOLinkageConfigDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetIOLinkageConfigDialog : BasePopupDialog
    {
        #region Field

        /// <summary>
        /// Backing store of the condition grid. Rows added, removed or edited in the grid are these
        /// very objects, and GetLinkageConditionInfoList returns them.
        /// </summary>
        private ObservableCollection<IOLinkageConditionInfo> m_LinkageConditionInfoList = new ObservableCollection<IOLinkageConditionInfo>();

        /// <summary>
        /// Row remembered by Ctrl+C. It is a reference, not a copy, so edits made to that row after
        /// copying change what a later Ctrl+V pastes.
        /// </summary>
        private IOLinkageConditionInfo m_CopyLinkageConditionInfo = null;
        #endregion

        #region DependencyProperty

        /// <summary>
        /// Defaults to true; none of the checks in this dialog depend on it.
        /// </summary>
        public static readonly DependencyProperty IsEnableLinkageProperty = DependencyProperty.Register("IsEnableLinkage", typeof(bool), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(true));

        /// <summary>
        /// Output point the rule drives, picked from LinkagePointList. OK refuses to close while it
        /// is null, and its PointType selects the range that OutputValue is checked against.
        /// </summary>
        public static readonly DependencyProperty LinkagePointProperty = DependencyProperty.Register("LinkagePoint", typeof(IOLinkagePoint), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(null));

        /// <summary>
        /// Checked on OK: it must be exactly 0 or 1 for a DO point, and anywhere from 0 to 20 for
        /// any other point type.
        /// </summary>
        public static readonly DependencyProperty OutputValueProperty = DependencyProperty.Register("OutputValue", typeof(double), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(0d));

        /// <summary>
        /// Stored as int but checked on OK to lie within the ushort range, 0 to 65535.
        /// </summary>
        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(int), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(0));

        public static readonly DependencyProperty ConditionTypeProperty = DependencyProperty.Register("ConditionType", typeof(int), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(0));

        public static readonly DependencyProperty ConditionTypeListProperty = DependencyProperty.Register("ConditionTypeList", typeof(List<KeyValuePair<int, string>>), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(null));

        /// <summary>
        /// Condition points: all DI points followed by all AI points. Init builds them, and
        /// SetLinkageConditionInfoList uses them as its lookup table.
        /// </summary>
        public static readonly DependencyProperty PointListProperty = DependencyProperty.Register("PointList", typeof(List<IOLinkagePoint>), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(null));

        /// <summary>
        /// Fixed 0 and 1 choices for DI condition values, filled by Init.
        /// </summary>
        public static readonly DependencyProperty DIValueListProperty = DependencyProperty.Register("DIValueList", typeof(List<KeyValuePair<double, string>>), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(null));

        /// <summary>
        /// Output points: all DO points followed by all AO points, built by Init.
        /// </summary>
        public static readonly DependencyProperty LinkagePointListProperty = DependencyProperty.Register("LinkagePointList", typeof(List<IOLinkagePoint>), typeof(SetIOLinkageConfigDialog), new PropertyMetadata(null));

        public bool IsEnableLinkage
        {
            get { return ( bool )GetValue( IsEnableLinkageProperty ); }
            set { SetValue( IsEnableLinkageProperty, value ); }
        }

        public IOLinkagePoint LinkagePoint
        {
            get { return ( IOLinkagePoint )GetValue( LinkagePointProperty ); }
            set { SetValue( LinkagePointProperty, value ); }
        }

        public double OutputValue
        {
            get { return ( double )GetValue( OutputValueProperty ); }
            set { SetValue( OutputValueProperty, value ); }
        }

        public int Delay
        {
            get { return ( int )GetValue( DelayProperty ); }
            set { SetValue( DelayProperty, value ); }
        }

        public int ConditionType
        {
            get { return ( int )GetValue( ConditionTypeProperty ); }
            set { SetValue( ConditionTypeProperty, value ); }
        }

        public List<KeyValuePair<int, string>> ConditionTypeList
        {
            get { return ( List<KeyValuePair<int, string>> )GetValue( ConditionTypeListProperty ); }
            set { SetValue( ConditionTypeListProperty, value ); }
        }

        public List<IOLinkagePoint> PointList
        {
            get { return ( List<IOLinkagePoint> )GetValue( PointListProperty ); }
            set { SetValue( PointListProperty, value ); }
        }

        public List<KeyValuePair<double, string>> DIValueList
        {
            get { return ( List<KeyValuePair<double, string>> )GetValue( DIValueListProperty ); }
            set { SetValue( DIValueListProperty, value ); }
        }

        public List<IOLinkagePoint> LinkagePointList
        {
            get { return ( List<IOLinkagePoint> )GetValue( LinkagePointListProperty ); }
            set { SetValue( LinkagePointListProperty, value ); }
        }
        #endregion

        #region Construct
        /// <summary>
        /// Binds the grid to the backing collection first, then fills every point list. The four
        /// counts set how many points of each type can be picked; a count of zero gives no points
        /// of that type.
        /// </summary>
        public SetIOLinkageConfigDialog( int diCount, int aiCount, int doCount, int aoCount )
        {
            InitializeComponent();
            dgvCondition.ItemsSource = m_LinkageConditionInfoList;
            Init( diCount, aiCount, doCount, aoCount );
            dgvCondition.PreviewKeyDown += new KeyEventHandler( DgvCondition_PreviewKeyDown );
        }
        #endregion

        #region Method

        /// <summary>
        /// Ctrl+C remembers the selected row. Ctrl+V writes that row's value for the current cell's
        /// column into each other selected row. The column's SortMemberPath is used as the property
        /// name, so paste works only where it names a property of IOLinkageConditionInfo. Any
        /// exception, such as the one raised when no property has that name, goes to
        /// TestHelper.OutputMsg and the key press otherwise does nothing.
        /// </summary>
        private void DgvCondition_PreviewKeyDown( object sender, KeyEventArgs e )
        {
            try
            {
                if( ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
                {
                    if( e.Key == Key.C )
                    {
                        if( dgvCondition.SelectedItem != null )
                        {
                            m_CopyLinkageConditionInfo = dgvCondition.SelectedItem as IOLinkageConditionInfo;
                        }
                    }
                    else if( e.Key == Key.V )
                    {
                        if( m_CopyLinkageConditionInfo != null )
                        {
                            if( dgvCondition.SelectedItems != null && dgvCondition.SelectedItems.Count > 0 )
                            {
                                // Nothing is pasted while the selected row is in edit mode, so the
                                // reflected write does not happen underneath an open cell editor.
                                var dataGridRow = (dgvCondition.ItemContainerGenerator.ContainerFromItem(dgvCondition.SelectedItem) as DataGridRow);
                                if (dataGridRow != null && dataGridRow.IsEditing == true)
                                {
                                    return;
                                }
                                string propertyName = dgvCondition.CurrentCell.Column.SortMemberPath;
                                if( !string.IsNullOrWhiteSpace( propertyName ) )
                                {
                                    // The Point column is assigned directly rather than through
                                    // reflection, so every target row receives the same
                                    // IOLinkagePoint instance as the copied row.
                                    if(propertyName=="Point")
                                    {
                                        foreach( var obj in dgvCondition.SelectedItems )
                                        {
                                            var info = obj as IOLinkageConditionInfo;
                                            // The copied row itself is skipped, and selected items
                                            // that are not IOLinkageConditionInfo are ignored.
                                            if( info != null && info != m_CopyLinkageConditionInfo )
                                            {
                                                info.Point = m_CopyLinkageConditionInfo.Point;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other columns go through reflection. The value is read
                                        // once from the copied row, and a null value pastes
                                        // nothing.
                                        object value = m_CopyLinkageConditionInfo.GetType().GetProperty( propertyName ).GetValue( m_CopyLinkageConditionInfo, null );
                                        if( value != null )
                                        {
                                            foreach( var obj in dgvCondition.SelectedItems )
                                            {
                                                var info = obj as IOLinkageConditionInfo;
                                                if( info != null && info != m_CopyLinkageConditionInfo )
                                                {
                                                    info.GetType().GetProperty( propertyName ).SetValue( info, value, null );
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }

            }
            catch( Exception ex )
            {
                TestHelper.OutputMsg( ex.ToString(), true );
            }
        }
        /// <summary>
        /// Point indices restart at 1 for each type, so a point is identified by type plus index.
        /// For example, diCount 2 and aiCount 1 give DI1, DI2, AI1. The same list object backs both
        /// PointList and the grid's point column.
        /// </summary>
        private void Init( int diCount, int aiCount, int doCount, int aoCount )
        {
            columnConditionType.ItemsSource = LinkageConditionHelper.Single.GetConditionList();
            List<IOLinkagePoint> list = new List<IOLinkagePoint>();
            for( int i = 0; i < diCount; i++ )
            {
                list.Add( new IOLinkagePoint { Index = i + 1, PointType = ( int )IOType.DI } );
            }
            for( int i = 0; i < aiCount; i++ )
            {
                list.Add( new IOLinkagePoint { Index = i + 1, PointType = ( int )IOType.AI } );
            }
            PointList = list;
            columnConditionPoint.ItemsSource = list;
            // A fresh list is needed for output points; adding to the previous one would put DO
            // and AO points into PointList.
            list = new List<IOLinkagePoint>();
            for( int i = 0; i < doCount; i++ )
            {
                list.Add( new IOLinkagePoint { Index = i + 1, PointType = ( int )IOType.DO } );
            }
            for( int i = 0; i < aoCount; i++ )
            {
                list.Add( new IOLinkagePoint { Index = i + 1, PointType = ( int )IOType.AO } );
            }
            LinkagePointList = list;

            // 0 and 1 are the only DI values, matching the check the OK handler applies to DI
            // conditions.
            var doValueList = new List<KeyValuePair<double, string>>();
            doValueList.Add( new KeyValuePair<double, string>( 0, "0" ) );
            doValueList.Add( new KeyValuePair<double, string>( 1, "1" ) );
            DIValueList = doValueList;
            // Two ways of combining the conditions, keyed 0 and 1, offered by the linkage
            // condition combo box.
            var doConditionList = new List<KeyValuePair<int, string>>();
            doConditionList.Add( new KeyValuePair<int, string>( 0, "任一条件成立" ) );
            doConditionList.Add( new KeyValuePair<int, string>( 1, "所有条件成立" ) );
            cmbLinkageCondition.ItemsSource = doConditionList;
        }
        /// <summary>
        /// Replaces the grid rows with new objects built from list; a null list just empties the
        /// grid. Each incoming point is swapped for the PointList instance with the same
        /// "type-index" key. For example, a DI point with Index 3 gets PointList's DI3 object. A
        /// point with no match, such as index 9 when diCount is 4, keeps the incoming object. Every
        /// item must have a non-null Point, and the caller's items are not modified.
        /// </summary>
        public void SetLinkageConditionInfoList( List<IOLinkageConditionInfo> list )
        {
            m_LinkageConditionInfoList.Clear();
            if( list != null )
            {
                Dictionary<string, IOLinkagePoint> dic = new Dictionary<string, IOLinkagePoint>();
                foreach( var point in PointList )
                {
                    string key = string.Format( "{0}-{1}", point.PointType, point.Index );
                    // Indexer assignment, so a repeated key overwrites instead of throwing; the
                    // last point with that key wins.
                    dic[key] = point;
                }
                foreach( var item in list )
                {
                    string key = string.Format( "{0}-{1}", item.Point.PointType, item.Point.Index );
                    IOLinkageConditionInfo info = new IOLinkageConditionInfo();
                    if( dic.ContainsKey( key ) )
                    {
                        info.Point = dic[key];
                    }
                    else
                    {
                        info.Point = item.Point;
                    }
                    info.Condition = item.Condition;
                    info.Value = item.Value;
                    m_LinkageConditionInfoList.Add( info );
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the same row objects. Adding to or removing from it leaves
        /// the grid alone, but editing an item changes the grid row.
        /// </summary>
        public List<IOLinkageConditionInfo> GetLinkageConditionInfoList()
        {
            return m_LinkageConditionInfoList.ToList();
        }
        #endregion


        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message and leaves
        /// DialogResult unset so the dialog stays open. Example: an output value of 0.5 is refused
        /// for a DO point but accepted for an AO point, which only needs 0 to 20.
        /// </summary>
        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            if( LinkagePoint == null )
            {
                UiMessageBox.ShowDialog( "请选择联动点!" );
                return;
            }
            if( LinkagePoint.PointType == ( int )IOType.DO )
            {
                if( this.OutputValue != 0 && this.OutputValue != 1 )
                {
                    UiMessageBox.ShowDialog( "联动输出值超出范围(0~1)!" );
                    return;
                }
            }
            else
            {
                if( this.OutputValue < 0 || this.OutputValue > 20 )
                {
                    UiMessageBox.ShowDialog( "联动输出值超出范围(0~20)!" );
                    return;
                }
            }

            // For example, a Delay of 70000 or -1 is refused.
            if( this.Delay < 0 || this.Delay > ushort.MaxValue )
            {
                this.btnOK.IsEnabled = true;
                UiMessageBox.ShowDialog( string.Format( "联动延时触发时间超出范围(0~{0})!", ushort.MaxValue ) );
                return;
            }
            // Each DI condition must use EqualTo with a value of exactly 0 or 1. Each AI condition
            // only needs a value from 0 to 20, with any condition type accepted. Rows of other
            // point types are not checked.
            foreach( var item in m_LinkageConditionInfoList )
            {
                if( item.Point.PointType == ( int )IOType.DI )
                {
                    if( item.Condition != LinkageCondition.EqualTo )
                    {
                        UiMessageBox.ShowDialog( string.Format( "{0}联动条件不正确(DI只支持等于条件)!", item.Point.Name ) );
                        return;
                    }
                    if( item.Value != 0 && item.Value != 1 )
                    {
                        UiMessageBox.ShowDialog( string.Format( "{0}联动条件值超出范围(0~1)!", item.Point.Name ) );
                        return;
                    }
                }
                else if( item.Point.PointType == ( int )IOType.AI )
                {
                    if( item.Value > 20 || item.Value < 0 )
                    {
                        UiMessageBox.ShowDialog( string.Format( "{0}联动条件值超出范围(0~20)!", item.Point.Name ) );
                        return;
                    }
                }
            }
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Adds a grid row whose Condition and Value are left as the new object sets them.
        /// </summary>
        private void btnAdd_Click( object sender, RoutedEventArgs e )
        {
            IOLinkageConditionInfo info = new IOLinkageConditionInfo();
            // A new row defaults to the first condition point. With no DI or AI points, no row
            // is added.
            if( this.PointList.Count > 0 )
            {
                info.Point = this.PointList.First();
                m_LinkageConditionInfoList.Add( info );
            }
        }

        /// <summary>
        /// Deletes the row object held in the clicked Hyperlink's Tag. A sender that is not a
        /// Hyperlink, or a Tag that is not a condition row, is ignored. Removing the row from the
        /// observable collection also removes it from the grid.
        /// </summary>
        private void linkDelete_Click( object sender, RoutedEventArgs e )
        {
            Hyperlink link = sender as Hyperlink;
            if( link == null )
            {
                return;
            }
            var info = link.Tag as IOLinkageConditionInfo;
            if( info == null )
            {
                return;
            }
            m_LinkageConditionInfoList.Remove( info );
        }
    }
}
