/*
 * Builds one structured operation-log record and writes it as JSON. OpLogItem collects key/value
 * pairs through chainable setters, and each setter returns the same instance. Write stamps the
 * time elapsed since construction, serializes the pairs and hands the text to
 * TestHelper.OutputOperationLog, which applies the level filter. JsonHelper is a separate one-call
 * serializer that uses a fixed date format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;


namespace WelneTro
{
    public class OpLogItem
    {
        /// <summary>
        /// Keys are unique, so a later setter overwrites an earlier one: SetMsg and SetResultMsg
        /// both write "ResultMsg", and the last call wins. Because the dictionary is sorted, JSON
        /// properties come out in key order, not call order.
        /// </summary>
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();

        /// <summary>
        /// Captured when the item is built, so OpTimeSpan measures from construction to Write, not
        /// from any later setter call.
        /// </summary>
        private DateTime m_createTime = DateTime.Now;
        public OpLogItem()
        { }

        public OpLogItem(Newtonsoft.Json.Linq.JObject jobject)
        {
            this.Append(jobject);
        }

        public OpLogItem(string source)
        {
            this.SetSource(source);
        }

        public OpLogItem(int commandID)
        {
            this.SetCommandID(commandID);
        }

        public OpLogItem(string source, int commandID)
        {
            this.SetSource(source);
            this.SetCommandID(commandID);
        }

        public OpLogItem(Newtonsoft.Json.Linq.JObject jobject, string source)
        {
            // Append runs before SetSource, so the explicit source replaces any "Source" property
            // that came from the JObject.
            this.Append(jobject);
            SetSource(source);
        }

        public OpLogItem(Newtonsoft.Json.Linq.JObject jobject, string source, int commandID)
        {
            this.Append(jobject);
            this.SetSource(source);
            this.SetCommandID(commandID);
        }

        /// <summary>
        /// 设置日志属性
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns>OpLogItem</returns>
        public OpLogItem SetValue(string key, object value)
        {
            m_values[key] = value;
            return this;
        }

        public OpLogItem SetCommandID(int commandID)
        {
            // Stored as hex text with a 0x prefix, e.g. 255 becomes "0xFF". A negative ID shows
            // its 32-bit two's complement, e.g. -1 becomes "0xFFFFFFFF".
            return this.SetValue("CommandID", string.Format("0x{0:X}", commandID));
        }

        public OpLogItem SetContent(string content)
        {
            return this.SetValue("Content", content);
        }

        private OpLogItem SetOpTimeSpan(DateTime startTime)
        {
            TimeSpan ts = DateTime.Now - startTime;
            // The cast truncates the fraction, so 12.7 ms is stored as 12.
            return this.SetValue("OpTimeSpan", (int)ts.TotalMilliseconds);
        }

        public OpLogItem SetResultMsg(string resultMsg, int resultCode)
        {
            this.SetResultCode(resultCode);
            return this.SetValue("ResultMsg", resultMsg);
        }

        public OpLogItem SetMsg(string resultMsg)
        {
            return this.SetValue("ResultMsg", resultMsg);
        }

        public OpLogItem SetResultCode(int resultCode)
        {
            // Same hex formatting as SetCommandID, e.g. 16 becomes "0x10".
            return this.SetValue("ResultCode", string.Format("0x{0:X}", resultCode));
        }

        public OpLogItem SetSource(string source)
        {
            return this.SetValue("Source", source); 
        }

        public OpLogItem SetMethord(string methord)
        {
            return this.SetValue("Methord", methord);
        }

        public OpLogItem Append(Newtonsoft.Json.Linq.JObject jobject)
        {
            if (jobject != null)
            {
                foreach (JProperty jProperty in jobject.Properties())
                {
                    // Only scalar properties with a non-null value are copied. Nested objects,
                    // arrays and JSON nulls are skipped, and copied names overwrite any existing
                    // keys.
                    if (jProperty.Value is JValue jValue && jValue.Value != null)
                    {
                        this.SetValue(jProperty.Name, jValue.Value);
                    }
                }
            }

            return this;
        }

        public OpLogItem SetOperator(object opt)
        {
            return this.SetValue("Operator", opt);
        }

        public void Write(LogLevel logLevel = LogLevel.Debug)
        {
            // Each call to Write recomputes OpTimeSpan, so writing the same item twice logs two
            // different durations.
            this.SetOpTimeSpan(m_createTime);
            TestHelper.OutputOperationLog(this.ToJson(), logLevel);
        }

        public string ToJson()
        {
            dynamic jobject = new DynamicJson();
            foreach (KeyValuePair<string, object> member in m_values)
            {
                jobject[member.Key] = member.Value;
            }

            return jobject.ToString();
        }
    }

    public class JsonHelper
    {
        /// <summary>
        /// Renders DateTime values as year-month-day and 24-hour time to the second, with no
        /// milliseconds or time zone.
        /// </summary>
        static Newtonsoft.Json.Converters.IsoDateTimeConverter s_timeFormat = new Newtonsoft.Json.Converters.IsoDateTimeConverter(){DateTimeFormat="yyyy-MM-dd HH:mm:ss"};

        public static string SerializeObject(object obj)
        {
            // Formatting.None gives compact single-line JSON.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, s_timeFormat);
        }
    }
}
