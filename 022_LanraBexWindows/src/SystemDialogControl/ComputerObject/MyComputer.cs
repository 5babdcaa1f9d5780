/*
 * Object for the computer in the system dialog controls that reports the MyComputer type and holds
 * its logical drives in an observable collection that bindings can follow.
 */
using System.Collections.ObjectModel;

namespace LanraBex.Windows.SystemDialogControl.ComputerObject
{
    public class MyComputer : NameObject
    {
        #region
        /// <summary>
        /// Registered without a default value, so the property is null until it is set.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LogicalDriverListProperty = System.Windows.DependencyProperty.Register(
            "LogicalDriverList",
            typeof(ObservableCollection<HDD>),
            typeof(MyComputer),
            new System.Windows.UIPropertyMetadata(
                (System.Windows.PropertyChangedCallback)null));
        public ObservableCollection<HDD> LogicalDriverList
        {
            get
            {
                return (ObservableCollection<HDD>)GetValue(LogicalDriverListProperty);
            }
            set
            {
                this.SetValue(LogicalDriverListProperty, value);
            }
        }
        #endregion
        
        public MyComputer()
        {
            // Each instance gets its own empty collection here, so drives added to one computer
            // never show up in another.
            LogicalDriverList = new ObservableCollection<HDD>();
        }
        #region Override
        protected override NameObjectType GetNameObjectType()
        {
            return NameObjectType.MyComputer;
        }
        #endregion
    }
}
