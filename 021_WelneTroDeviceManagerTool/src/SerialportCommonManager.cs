/*
 * Supplies the fixed option lists that serial port settings are chosen from. Each list pairs the
 * number to store with the text to display. A single instance is created on first access through
 * Single, and each method returns a new list, so callers can modify a result without affecting
 * later calls. The lists do not share one key scheme: baud rates are keyed by rate or by code, and
 * the two stop-bit lists give the same key different meanings.
 */
using System;
using System.Collections.Generic;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public class SerialPortCommonManager
    {
        private static SerialPortCommonManager s_Manager;

        public static SerialPortCommonManager Single
        {
            get
            {
                // Creates the instance on first read of Single; later reads return the same
                // object.
                if (s_Manager == null)
                {
                    s_Manager = new SerialPortCommonManager();
                }
                return s_Manager;
            }
        }

        /// <summary>
        /// Private, so Single is the only way to obtain an instance.
        /// </summary>
        private SerialPortCommonManager() 
        {
        }

        /// <summary>
        /// 获取波特率数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // The key is the actual rate, not a code; compare GetBaudrateCodeList.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1200,"1200"),
                new KeyValuePair<int, string>(2400,"2400"),
                new KeyValuePair<int, string>(4800,"4800"),
                new KeyValuePair<int, string>(9600,"9600"),
                new KeyValuePair<int, string>(19200,"19200"),
                new KeyValuePair<int, string>(38400,"38400"),
                new KeyValuePair<int, string>(57600,"57600"),
                new KeyValuePair<int, string>(115200,"115200")
            };
        }

        public List<KeyValuePair<int, string>> GetBaudrateList(List<int> baudrates)
        {
           List<KeyValuePair<int, string>> list= new List<KeyValuePair<int, string>>();
           // Keeps the caller's order and duplicates; each rate's text is its decimal form.
           foreach (var item in baudrates)
	        {
		        list.Add((new KeyValuePair<int, string>(item,item.ToString())));
	        }
            return list;
        }

        /// <summary>
        /// 获取波特率代码
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetBaudrateCodeList()
        {
            // Keys are codes 0 to 7 in rising rate order, plus -1 for the localized "all" entry.
            // Example: code 3 means 9600, whereas GetBaudrateList uses 9600 itself as the key.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(-1,MultiLanguageHelper.GetMultiLanguage("Common.All")),
                new KeyValuePair<int, string>(0,"1200"),
                new KeyValuePair<int, string>(1,"2400"),
                new KeyValuePair<int, string>(2,"4800"),
                new KeyValuePair<int, string>(3,"9600"),
                new KeyValuePair<int, string>(4,"19200"),
                new KeyValuePair<int, string>(5,"38400"),
                new KeyValuePair<int, string>(6,"57600"),
                new KeyValuePair<int, string>(7,"115200")
            };
        }

        /// <summary>
        /// 获取数据位数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(6,"6"),
                new KeyValuePair<int, string>(7,"7"),
                new KeyValuePair<int, string>(8,"8")
            };
        }

        /// <summary>
        /// 获取校验位数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetParityList()
        {
            // Parity codes run 0 to 4; GetAppointParityList offers only codes 0 to 2.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0,"None"),
                new KeyValuePair<int, string>(1,"Odd"),
                new KeyValuePair<int, string>(2,"Even"),
                new KeyValuePair<int, string>(3,"Mark"),
                new KeyValuePair<int, string>(4,"Spaces")
            };
        }

        /// <summary>
        /// 获取校验位数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetAppointParityList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0,"None"),
                new KeyValuePair<int, string>(1,"Odd"),
                new KeyValuePair<int, string>(2,"Even")
            };
        }

        public string GetParityString(int parity)
        {
            string returnStr="";
            // Maps the same codes as GetParityList back to text. Example: 3 gives "Mark", while an
            // unknown code such as 7 gives an empty string.
            switch (parity)
            {
                case 0:returnStr = "None";break;
                case 1:returnStr = "Odd"; break;
                case 2:returnStr = "Even"; break;
                case 3:returnStr = "Mark"; break;
                case 4:returnStr = "Spaces"; break;
            };
            return returnStr;
        }


        /// <summary>
        /// 获取停止位数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetStopbitList()
        {
            // Here key 2 means two stop bits. In GetAllStopbitList, key 2 means 1.5 and key 3
            // means 2, so a stored key must be read against the list it came from.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1,"1"),
                new KeyValuePair<int, string>(2,"2")                
            };
        }

        /// <summary>
        /// 获取停止位数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetAllStopbitList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1,"1"),
                new KeyValuePair<int, string>(2,"1.5"),
                new KeyValuePair<int, string>(3,"2")
            };
        }

        /// <summary>
        /// 获取流控制数据
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetFlowControlList()
        {
            // Offers only key 0, with its text taken from the language resource
            // "Common.NoFlowCtrl".
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("Common.NoFlowCtrl"))
            };
        }
    }
}
