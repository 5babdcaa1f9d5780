using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     带所有者的可通知集合, 用于树视图的根节点列表和节点的子节点列表。
    public class ObservableList<T> : ObservableCollection<T>
    {
        //
        // 摘要:
        //     获取此列表的所有者(WelneTro.TreeView.Tree.UiTreeListView 或 WelneTro.TreeView.Tree.UiTreeListNode)。
        public object Owner { get; private set; }

        //
        // 摘要:
        //     初始化 WelneTro.TreeView.Tree.ObservableList`1 类的新实例。
        //
        // 参数:
        //   owner:
        //     列表的所有者。
        public ObservableList(object owner)
        {
            Owner = owner;
        }

        //
        // 摘要:
        //     属性值(Count、Item[])更改时发生。
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        //
        // 摘要:
        //     按指定的比较方法排序; 排序后发出 Reset 通知。
        //
        // 参数:
        //   comparison:
        //     比较元素时使用的方法。
        public void Sort(Comparison<T> comparison)
        {
            List<T> list = new List<T>(Items);
            list.Sort(comparison);
            CheckReentrancy();
            Items.Clear();
            foreach (T item in list)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
