/*
 * Describes one device model by ID and name, with counts of its network, serial and socket
 * entries. Only ModelName raises PropertyChanged; the ID and counts are set silently and default
 * to 0.
 */
using System;
using System.ComponentModel;

namespace LanraBex.Entity
{
    /// <summary>
    /// 型番
    /// </summary>
    public class ModelObject : INotifyPropertyChanged
    {
        #region 属性

        private Int32 m_ModelID;

        public Int32 ModelID
        {
            get { return m_ModelID; }
            set { m_ModelID = value; }
        }

        /// <summary>
        /// The counts are plain Int32 values with no range check, so negative numbers are stored as
        /// given.
        /// </summary>
        private Int32 m_NetCount;

        public Int32 NetCount
        {
            get { return m_NetCount; }
            set { m_NetCount = value; }
        }

        private Int32 m_ComCount;

        public Int32 ComCount
        {
            get { return m_ComCount; }
            set { m_ComCount = value; }
        }

        private Int32 m_SocketCount;

        public Int32 SocketCount
        {
            get { return m_SocketCount; }
            set { m_SocketCount = value; }
        }

        private String m_ModelName;

        public String ModelName
        {
            get { return m_ModelName; }
            set { m_ModelName = value; OnPropertyChanged("ModelName"); }                                    
        }

        #endregion
          
        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; otherwise the event
        /// field is null and the call does nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
