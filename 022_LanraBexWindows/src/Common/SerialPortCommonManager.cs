/*
 * A single shared manager that supplies fixed option lists for serial port settings: baud rate,
 * data bits, parity, stop bits and flow control. Each list pairs an integer key with its display
 * text. Every call builds a new List, so a caller can change its copy without affecting other
 * callers. The one instance is created the first time Single is read, and the private constructor
 * allows no other way to create it.
 */
namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 串口对象通用管理
    /// </summary>
    public class SerialPortCommonManager
    {
        #region
        /// <summary>
        /// Stays null until Single is first read, and then holds the one instance for the rest of
        /// the process.
        /// </summary>
        private static SerialPortCommonManager s_Manager;

        public static SerialPortCommonManager Single
        {
            get
            {
                if (s_Manager == null)
                {
                    s_Manager = new SerialPortCommonManager();
                }
                return s_Manager;
            }
        }

        /// <summary>
        /// Being private, this constructor lets only Single create an instance.
        /// </summary>
        private SerialPortCommonManager()
        {
        }
        #endregion

        #region 波特率
        /// <summary>
        /// Each key is the real bit rate, and its text is the same number written out. For example,
        /// the key 9600 has the text "9600". There are eight rates, from 1200 up to 115200.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetBaudrateList()
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>()
            {
                new System.Collections.Generic.KeyValuePair<int, string>(1200, "1200"),
                new System.Collections.Generic.KeyValuePair<int, string>(2400,"2400"),
                new System.Collections.Generic.KeyValuePair<int, string>(4800,"4800"),
                new System.Collections.Generic.KeyValuePair<int, string>(9600,"9600"),
                new System.Collections.Generic.KeyValuePair<int, string>(19200,"19200"),
                new System.Collections.Generic.KeyValuePair<int, string>(38400,"38400"),
                new System.Collections.Generic.KeyValuePair<int, string>(57600,"57600"),
                new System.Collections.Generic.KeyValuePair<int, string>(115200,"115200")
            };
            return list;
        }

        /// <summary>
        /// Builds pairs from the caller's rates in the same order. Duplicates are kept, and an
        /// empty input gives an empty list. For example, [9600, 115200] gives (9600,"9600") and
        /// (115200,"115200").
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetBaudrateList(System.Collections.Generic.List<int> baudrates)
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
            foreach (int baudrate in baudrates)
            {
                list.Add(new System.Collections.Generic.KeyValuePair<int, string>(baudrate, baudrate.ToString()));
            }
            return list;
        }

        /// <summary>
        /// Unlike GetBaudrateList, the keys here are position codes, not rates. Code n labels the
        /// rate at index n of GetBaudrateList; for example, code 3 shows "9600". The entry -1, "所有"
        /// (all), comes first, so a selector can offer a choice that does not limit the rate.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetBaudrateCodeList()
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>()
            {
                new System.Collections.Generic.KeyValuePair<int, string>(-1, "所有"),
                new System.Collections.Generic.KeyValuePair<int, string>(0, "1200"),
                new System.Collections.Generic.KeyValuePair<int, string>(1,"2400"),
                new System.Collections.Generic.KeyValuePair<int, string>(2,"4800"),
                new System.Collections.Generic.KeyValuePair<int, string>(3,"9600"),
                new System.Collections.Generic.KeyValuePair<int, string>(4,"19200"),
                new System.Collections.Generic.KeyValuePair<int, string>(5,"38400"),
                new System.Collections.Generic.KeyValuePair<int, string>(6,"57600"),
                new System.Collections.Generic.KeyValuePair<int, string>(7,"115200")
            };
            return list;
        }
        #endregion

        #region 数据位
        /// <summary>
        /// Only 6, 7 and 8 data bits are offered, and each key equals its shown number.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetDatabitList()
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>()
            {
                new System.Collections.Generic.KeyValuePair<int, string>(6,"6"),
                new System.Collections.Generic.KeyValuePair<int, string>(7,"7"),
                new System.Collections.Generic.KeyValuePair<int, string>(8,"8")
            };
            return list;
        }
        #endregion

        #region 奇偶检验
        /// <summary>
        /// Codes 0 to 4 map to the parity names None, Odd, Even, Mark and Spaces, in that order.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetParityList()
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>()
            {
                new System.Collections.Generic.KeyValuePair<int, string>(0, "None"),
                new System.Collections.Generic.KeyValuePair<int, string>(1,"Odd"),
                new System.Collections.Generic.KeyValuePair<int, string>(2,"Even"),
                new System.Collections.Generic.KeyValuePair<int, string>(3,"Mark"),
                new System.Collections.Generic.KeyValuePair<int, string>(4,"Spaces")
            };
            return list;
        }
        #endregion

        #region 停止位
        /// <summary>
        /// Only one or two stop bits are offered, with keys equal to their text.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetStopbitList()
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>()
            {
                new System.Collections.Generic.KeyValuePair<int, string>(1,"1"),
                new System.Collections.Generic.KeyValuePair<int, string>(2,"2")
            };
            return list;
        }
        #endregion

        #region 流控制
        /// <summary>
        /// Holds a single entry, key 0 with the text "无流量控制" (no flow control), so no other flow
        /// control mode can be chosen from this list.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> GetFlowControlList()
         {
             System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>()
            {
                new System.Collections.Generic.KeyValuePair<int, string>(0, "无流量控制")
            };
             return list;
         }
        #endregion
    }
}
