using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace LanraBex.Windows
{
    /// <summary>
    /// One row of the rights tree of a security object or lock: a privilege class (top level)
    /// with its privileges (PurviewList), each holding its values (PurviewValueList, one per
    /// column).
    /// </summary>
    public class Purview
    {
        public Purview()
        {
            PurviewList = new List<Purview>();
            PurviewValueList = new ObservableCollection<PurviewValueObject>();
        }

        public string PurviewName { get; set; }

        public int PrivilegeClassID { get; set; }

        public int PVID { get; set; }

        public object Icon { get; set; }

        public Purview ParentPurview { get; set; }

        public List<Purview> PurviewList { get; set; }

        public ObservableCollection<PurviewValueObject> PurviewValueList { get; set; }

        public bool HasChilren
        {
            get { return PurviewList.Count > 0; }
        }

        /// <summary>
        /// The "select all" text stands beside the box of a class row only.
        /// </summary>
        public Visibility FullSelectTextVisibility
        {
            get { return HasChilren ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override string ToString()
        {
            return PurviewName;
        }
    }

    /// <summary>
    /// One value (tick) of a Purview. Ticking a class row ticks or clears all its privileges at
    /// the same index; a privilege's tick sets its class row to true when all are ticked, false
    /// when none is, null when mixed.
    /// </summary>
    public class PurviewValueObject : INotifyPropertyChanged
    {
        private bool? m_value;

        public event PropertyChangedEventHandler PropertyChanged;

        public PurviewValueObject()
        {
            IsEnable = true;
        }

        public Purview Owner { get; set; }

        public int Index { get; set; }

        public string Description { get; set; }

        public bool IsEnable { get; set; }

        public bool? Value
        {
            get { return m_value; }
            set
            {
                if (m_value == value)
                {
                    return;
                }
                m_value = value;
                OnPropertyChanged("Value");
                if (Owner == null)
                {
                    return;
                }
                if (value.HasValue)
                {
                    foreach (Purview child in Owner.PurviewList)
                    {
                        if (child.PurviewValueList.Count > Index)
                        {
                            child.PurviewValueList[Index].SetValue(value);
                        }
                    }
                }
                Purview parent = Owner.ParentPurview;
                if (parent != null && parent.PurviewValueList.Count > Index)
                {
                    List<bool?> values = parent.PurviewList.Where(p => p.PurviewValueList.Count > Index).Select(p => p.PurviewValueList[Index].Value).ToList();
                    parent.PurviewValueList[Index].SetValue(values.All(v => v == true) ? true : values.All(v => v == false) ? false : (bool?)null);
                }
            }
        }

        /// <summary>
        /// Sets the value without passing it on to the rows above or below.
        /// </summary>
        private void SetValue(bool? value)
        {
            if (m_value != value)
            {
                m_value = value;
                OnPropertyChanged("Value");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
