/*
 * Edits a list of IO linkage conditions, each tying a DI or AI point to a condition and a value.
 * The constructor builds the selectable points and binds the row list to lbCondition. The caller
 * then loads rows with SetLinkageConditionInfoList, which needs PointList from the constructor.
 * After OK, the caller reads the rows back with GetLinkageConditionInfoList. The OK handler
 * rejects duplicate points and out-of-range AI values before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Entity;
using LanraBex.Windows;
using WelneTro.DeviceManagerTool.Common;

namespace WelneTro.DeviceManagerTool.Dialog
{
    public partial class IOLinkageConditionDialog : BasePopupDialog
    {
        public static readonly DependencyProperty ConditionTypeListProperty = DependencyProperty.Register("ConditionTypeList", typeof(List<KeyValuePair<int, string>>), typeof(IOLinkageConditionDialog), new PropertyMetadata(null));
        public List<KeyValuePair<int, string>> ConditionTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ConditionTypeListProperty); }
            set { SetValue(ConditionTypeListProperty, value); }
        }

        public static readonly DependencyProperty PointListProperty = DependencyProperty.Register("PointList", typeof(List<IOLinkagePoint>), typeof(IOLinkageConditionDialog), new PropertyMetadata(null));
        public List<IOLinkagePoint> PointList
        {
            get { return (List<IOLinkagePoint>)GetValue(PointListProperty); }
            set { SetValue(PointListProperty, value); }
        }

        public static readonly DependencyProperty DIValueListProperty = DependencyProperty.Register("DIValueList", typeof(List<KeyValuePair<double, string>>), typeof(IOLinkageConditionDialog), new PropertyMetadata(null));
        public List<KeyValuePair<double, string>> DIValueList
        {
            get { return (List<KeyValuePair<double, string>>)GetValue(DIValueListProperty); }
            set { SetValue(DIValueListProperty, value); }
        }

        /// <summary>
        /// This collection is the only store of rows, and it is the list's ItemsSource, so adding
        /// or removing a row updates the list at once.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<IOLinkageConditionInfo> m_LinkageConditionInfoList = new System.Collections.ObjectModel.ObservableCollection<IOLinkageConditionInfo>();
        public IOLinkageConditionDialog(int diCount, int aiCount)
        {
            this.InitializeComponent();
            this.lbCondition.ItemsSource = this.m_LinkageConditionInfoList;
            this.Init(diCount, aiCount);
        }

        /// <summary>
        /// Points are numbered from 1 within each type. For example, diCount 2 and aiCount 1 give
        /// the keys 3-1, 3-2 and 4-1, so type and index are both needed to identify a point.
        /// </summary>
        private void Init(int diCount, int aiCount)
        {
            this.ConditionTypeList = LinkageConditionHelper.Single.GetConditionList();
            List<IOLinkagePoint> pointList = new List<IOLinkagePoint>();
            for (int i = 0; i < diCount; i++)
            {
                pointList.Add(new IOLinkagePoint() { Index = i + 1, PointType = 3 });
            }
            for (int i = 0; i < aiCount; i++)
            {
                pointList.Add(new IOLinkagePoint() { Index = i + 1, PointType = 4});
            }
            this.PointList = pointList;

            // The values offered for a DI condition are 0 and 1.
            List<KeyValuePair<double, string>> diValueList = new List<KeyValuePair<double,string>>();
            diValueList.Add(new KeyValuePair<double, string>(0, "0"));
            diValueList.Add(new KeyValuePair<double, string>(1, "1"));
            this.DIValueList = diValueList;
        }

        /// <summary>
        /// A null list just clears the rows. Each stored entry is copied into a new
        /// IOLinkageConditionInfo, so edits in the dialog do not change the caller's objects. If a
        /// point with the same type-index key exists in PointList, that point object is used
        /// instead of the stored one; otherwise the stored point is kept as it is.
        /// </summary>
        public void SetLinkageConditionInfoList(List<IOLinkageConditionInfo> list)
        {
            this.m_LinkageConditionInfoList.Clear();
            if (list != null)
            {
                Dictionary<string, IOLinkagePoint> pointDic = new Dictionary<string, IOLinkagePoint>();
                foreach (IOLinkagePoint point in this.PointList)
                {
                    string key = string.Format("{0}-{1}", point.PointType, point.Index);
                    // Assigning by indexer means a repeated key overwrites the earlier entry
                    // instead of throwing, as Add would.
                    pointDic[key] = point;
                }
                foreach (IOLinkageConditionInfo info in list)
                {
                    string key = string.Format("{0}-{1}", info.Point.PointType, info.Point.Index);
                    //type相同，index都存在用UI的点位名称（防止提取存储数据时XML文件中点位名称被改变!）
                    IOLinkageConditionInfo temp = new IOLinkageConditionInfo();
                    if (pointDic.ContainsKey(key))
                    {
                        temp.Point = pointDic[key];
                    }
                    else
                    {
                        temp.Point = info.Point;
                    }
                    temp.Condition = info.Condition;
                    temp.Value = info.Value;
                    this.m_LinkageConditionInfoList.Add(temp);
                }
            }
        }

        /// <summary>
        /// ToList takes a snapshot, so rows changed after this call are not reflected in the
        /// returned list.
        /// </summary>
        public List<IOLinkageConditionInfo> GetLinkageConditionInfoList()
        {
            return this.m_LinkageConditionInfoList.ToList();
        }

        /// <summary>
        /// The checks run row by row in list order. The first failure shows a message and returns
        /// without setting DialogResult, so the dialog stays open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            List<string> pointList = new List<string>();
            foreach(IOLinkageConditionInfo info in this.m_LinkageConditionInfoList)
            {
                string key = string.Format("{0}-{1}", info.Point.PointType, info.Point.Index);
                // Two rows pointing at the same type and index, such as two rows on 4-1, count as
                // duplicates. The second one triggers the message.
                if(!pointList.Contains(key))
                {
                    pointList.Add(key);
                }
                else
                {
                    UiMessageBox.ShowDialog(string.Format("{0}条件重复!", info.Point.Name), null);
                    return;
                }

                // Only AI values are range-checked, and both ends are inclusive: 0 and 20.0 pass,
                // while 20.1 or -0.5 fail. DI values are not checked here.
                if (info.Point.PointType == 4)//AI
                {
                    if (info.Value > 20.0 || info.Value < 0)
                    {
                        UiMessageBox.ShowDialog(string.Format("{0}联动条件值超出范围(0~20)!", info.Point.Name), null);
                        return;
                    }
                }
            }
            // The dialog closes with OK only after every row has passed both checks.
            this.DialogResult = LanraBex.Windows.DialogResult.OK;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if(btn == null)
            {
                return;
            }
            // The button's DataContext is the row it sits in, so that row object is the one
            // removed from the collection.
            IOLinkageConditionInfo info = btn.DataContext as IOLinkageConditionInfo;
            if(info == null)
            {
                return;
            }
            this.m_LinkageConditionInfoList.Remove(info);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            IOLinkageConditionInfo info = new IOLinkageConditionInfo();
            // With no points (both counts zero) no row is added; btnOK_Click reads
            // Point.PointType, so a row without a point must not reach it.
            if(this.PointList.Count > 0)
            {
                // A new row defaults to the first point, which is the first DI if diCount is above
                // zero and otherwise the first AI.
                info.Point = this.PointList.First();
                this.m_LinkageConditionInfoList.Add(info);
            }
        }
    }
}
