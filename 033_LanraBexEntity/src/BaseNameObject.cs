/*
 * Gives an entity a key, a class identifier and a display name, and lets bindings observe it
 * through INotifyPropertyChanged. A static table maps a parent class identifier to the child
 * identifiers that count as derived from it. The static constructor fills it once, and
 * IsObjectFrom consults it. With the entries set there, Device has an empty set, so the test
 * succeeds only when child equals parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LanraBex.Entity
{
    public class BaseNameObject : INotifyPropertyChanged
    {
        static BaseNameObject()
        {
            s_ClassIDList = new Dictionary<ClassID, HashSet<ClassID>>();
            s_ClassIDList = new Dictionary<ClassID, HashSet<ClassID>>();
            s_ClassIDList.Add(ClassID.Device, new HashSet<ClassID>());
        }

        public BaseNameObject()
        {

        }

        private static Dictionary<ClassID, HashSet<ClassID>> s_ClassIDList;

        /// <summary>
        /// A lookup miss and a parent with no listed children both fall through to false.
        /// IsObjectFrom(Device, Device) returns true by the equality check alone.
        /// </summary>
        public static bool IsObjectFrom(ClassID child, ClassID parent)
        {
            if (child == parent)
            {
                return true;
            }

            HashSet<ClassID> childList;
            if (s_ClassIDList.TryGetValue(parent, out childList))
            {
                if (childList.Contains(child))
                {
                    return true;
                }
            }

            return false;
        }

        private string m_Key;
        public string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }

        private ClassID m_ObjectClassID;
        public ClassID ObjectClassID
        {
            get { return m_ObjectClassID; }
            set { m_ObjectClassID = value; }
        }

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                // Only Name raises PropertyChanged; setting Key or ObjectClassID notifies no
                // listener.
                OnPropertyChanged("Name");
            }
        }

        internal void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


}
