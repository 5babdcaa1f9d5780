/*
 * Row entity for the status of one virtual COM port: port number, occupied flag, device name, MAC,
 * IP and port. Every property except ComIndex reports changes through PropertyChanged. String
 * members start as empty strings, so a new row binds blanks rather than nulls.
 */
using System;
using System.ComponentModel;

namespace LanraBex.Entity
{
    /// <summary>
    /// VCom状态
    /// 设备列表用该实体
    /// （未在模型中添加）
    /// </summary>
    public class LanraBexStatusInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// COM口号
        /// </summary>
        private Int32 m_ComIndex;
        /// <summary>
        /// ComIndex is the one property that raises no notification, so a change made after binding
        /// is not announced.
        /// </summary>
        public Int32 ComIndex
        {
            get { return m_ComIndex; }
            set { m_ComIndex = value; }
        }

        /// <summary>
        /// 状态：0--可占用 1--已占用
        /// </summary>
        private Int32 m_Status;
        /// <summary>
        /// Any Int32 is stored; the setter does not check it against the two documented values.
        /// </summary>
        public Int32 Status
        {
            get { return m_Status; }
            set { m_Status = value; OnPropertyChanged("Status"); }
        }

        /// <summary>
        /// 设备名称
        /// </summary>
        private String m_DeviceName = "";
        public String DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; OnPropertyChanged("DeviceName"); }
        }

        /// <summary>
        /// MAC地址
        /// </summary>
        private String m_MAC = "";
        public String MAC
        {
            get { return m_MAC; }
            set { m_MAC = value; OnPropertyChanged("MAC"); }
        }

        /// <summary>
        /// IP地址
        /// </summary>
        private String m_IP = "";
        public String IP
        {
            get { return m_IP; }
            set { m_IP = value; OnPropertyChanged("IP"); }
        }

        private Int32 m_Port;
        public Int32 Port
        {
            get { return m_Port; }
            set { m_Port = value; OnPropertyChanged("Port"); }
        }

        /// <summary>
        /// “映射串口”占用的COM口号
        /// 已弃用
        /// </summary>
        private String m_C2000Com = "";
        public String C2000Com
        {
            get { return m_C2000Com; }
            set { m_C2000Com = value; OnPropertyChanged("C2000Com"); }
        }

        /// <summary>
        /// “虚拟串口”占用的COM口号
        /// 已弃用
        /// </summary>
        private String m_LanraBex = "";
        public String LanraBex
        {
            get { return m_LanraBex; }
            set { m_LanraBex = value; OnPropertyChanged("LanraBex"); }
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; with no handler attached, the event field is
        /// null and nothing is raised. Each notifying setter assigns its field first, so handlers
        /// read the new value.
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
