/*
 * Holds one log entry as a numeric type code, a timestamp and text, and turns a type code into a
 * readable description through a fixed table that is built once in a static constructor. The entry
 * stores its type as a plain int, so LogType.GetLogTypeDesc can label it. A code missing from the
 * table gets a generated label that carries the number, rather than an exception.
 */
using System;
using System.Collections.Generic;

namespace WelneTro
{
    /// <summary>
    /// GPRSDTU 的日志记录类
    /// </summary>
    public class GPRSDTULog
    {
        private int m_LogType = 0;
        /// <summary>
        /// Defaults to the moment the entry object is created, not when the logged event happened,
        /// unless LogTime is set afterwards.
        /// </summary>
        private DateTime m_LogTime = DateTime.Now;
        private string m_LogContent = "";

        public int LogType
        {
            get { return m_LogType; }
            set { m_LogType = value; }
        }

        public DateTime LogTime
        {
            get { return m_LogTime; }
            set { m_LogTime = value; }
        }

        public string LogContent
        {
            get { return m_LogContent; }
            set { m_LogContent = value; }
        }
    }

    /// <summary>
    /// 日志类型帮助类
    /// </summary>
    public static class LogType
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards; its keys are 1 to 18
        /// plus 999.
        /// </summary>
        private static Dictionary<int, string> s_LogTypeList;

        static LogType()
        {
            s_LogTypeList = new Dictionary<int, string>();
            s_LogTypeList.Add(1, "程序启动");
            s_LogTypeList.Add(2, "程序复位");
            s_LogTypeList.Add(3, "连接事件");
            s_LogTypeList.Add(4, "连接断开事件");
            s_LogTypeList.Add(5, "Gprs睡眠事件");
            s_LogTypeList.Add(6, "Gprs唤醒事件");
            s_LogTypeList.Add(7, "参数设置事件");
            s_LogTypeList.Add(8, "串口数据转发事件");
            s_LogTypeList.Add(9, "Gprs数据转发事件");
            s_LogTypeList.Add(10, "新短信事件");
            s_LogTypeList.Add(11, "发送短信事件");
            s_LogTypeList.Add(12, "电话事件");
            s_LogTypeList.Add(13, "定时状态记录事件");
            s_LogTypeList.Add(14, "数据缓冲满告警");
            s_LogTypeList.Add(15, "错误短信告警");
            s_LogTypeList.Add(16, "短信屏蔽号码");
            s_LogTypeList.Add(17, "校准时间");
            s_LogTypeList.Add(18, "启动升级");
            s_LogTypeList.Add(999, "其他");
        }

        public static string GetLogTypeDesc(int logType)
        {
            string desc = "";
            // On a miss, TryGetValue overwrites desc with null, and the format below then replaces
            // it; for example, code 20 yields 未知(20).
            if (!s_LogTypeList.TryGetValue(logType, out desc))
            {
                desc = string.Format("未知({0})", logType);
            }
            return desc;
        }
    }
}
