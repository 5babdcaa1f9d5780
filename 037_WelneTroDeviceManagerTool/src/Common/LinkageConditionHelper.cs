/*
 * Keeps the fixed table of linkage comparison codes and their labels in one lazily created shared
 * instance. Codes 1 to 6 mean greater than, less than, equal, greater or equal, less or equal and
 * not equal. Pickers read the whole list, and stored codes are turned back into labels by lookup.
 */
using System;
using System.Collections.Generic;

namespace WelneTro.DeviceManagerTool.Common
{
    /// <summary>
    /// 联动条件帮助类
    /// </summary>
    public class LinkageConditionHelper
    {
        private static LinkageConditionHelper s_Single;

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static LinkageConditionHelper Single
        {
            get { return s_Single ?? (s_Single = new LinkageConditionHelper()); }
        }

        /// <summary>
        /// 条件集合
        /// </summary>
        private List<KeyValuePair<int, string>> m_ConditionList = new List<KeyValuePair<int, string>>();

        /// <summary>
        /// 构造
        /// </summary>
        private LinkageConditionHelper()
        {
            m_ConditionList.Add(new KeyValuePair<int, string>(1, "大于"));
            m_ConditionList.Add(new KeyValuePair<int, string>(2, "小于"));
            m_ConditionList.Add(new KeyValuePair<int, string>(3, "等于"));
            m_ConditionList.Add(new KeyValuePair<int, string>(4, "大于等于"));
            m_ConditionList.Add(new KeyValuePair<int, string>(5, "小于等于"));
            m_ConditionList.Add(new KeyValuePair<int, string>(6, "不等于"));
        }

        /// <summary>
        /// 获取联动条件集合
        /// </summary>
        /// <returns>联动条件集合</returns>
        public List<KeyValuePair<int, string>> GetConditionList()
        {
            // Returns the internal list itself, not a copy, so a caller that adds or removes
            // entries changes what GetConditionDesc finds.
            return m_ConditionList;
        }

        /// <summary>
        /// 根据条件获取条件描述
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>条件描述</returns>
        public string GetConditionDesc(int condition)
        {
            // Linear search: with duplicate codes the first match wins, and a code with no entry,
            // such as 0 or 7, gives an empty string.
            foreach (var con in m_ConditionList)
            {
                if (con.Key == condition)
                {
                    return con.Value;
                }
            }

            return "";
        }
    }
}
