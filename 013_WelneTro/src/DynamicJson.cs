using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelneTro
{
    /// <summary>
    /// 动态Json对象, 按键设置值后输出紧凑的Json文本
    /// </summary>
    public class DynamicJson
    {
        private readonly JObject m_jobject = new JObject();

        public object this[string key]
        {
            get
            {
                JToken token = m_jobject[key];
                return token is JValue jValue ? jValue.Value : token;
            }
            set
            {
                m_jobject[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
        }

        public override string ToString()
        {
            return m_jobject.ToString(Formatting.None);
        }
    }
}
