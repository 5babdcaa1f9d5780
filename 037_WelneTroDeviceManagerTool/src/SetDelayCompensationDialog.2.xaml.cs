/*
 * Holds one serial port's delay-compensation row: the port number, its display name, the delay
 * value and the text result of the last set request. ComName, DelayTime and OperationResult raise
 * PropertyChanged, so a bound grid row refreshes, including when a result is written later from a
 * reply callback.
 */
using System.ComponentModel;

namespace WelneTro.DeviceManagerTool
{
    public class DelayCompensationInfo : INotifyPropertyChanged
    {
        #region 成员变量
        private int m_ComId;
        /// <summary>
        /// Setting ComId raises no PropertyChanged; SetDelayCompensationDialog assigns it once,
        /// before the row is bound to the grid.
        /// </summary>
        public int ComId
        {
            get { return m_ComId; }
            set { m_ComId = value; }
        }

        private string m_ComName;
        public string ComName
        {
            get { return m_ComName; }
            set { m_ComName = value; OnPropertyChanged("ComName"); }
        }

        private int m_DelayTime;
        public int DelayTime
        {
            get { return m_DelayTime; }
            set { m_DelayTime = value; OnPropertyChanged("DelayTime"); }
        }

        private string m_OperationResult;
        public string OperationResult
        {
            get { return m_OperationResult; }
            set { m_OperationResult = value; OnPropertyChanged("OperationResult"); }
        }
        #endregion
        #region NotifyProperty
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
