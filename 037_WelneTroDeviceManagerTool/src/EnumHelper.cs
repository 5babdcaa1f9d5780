/*
 * Extension helpers for display text, JSON and stepwise list processing. Enum values and
 * properties get their display text from DescribeAttribute and fall back to the member name when
 * it is absent. The list converters use that text to pair each enum value's integer with its
 * label, optionally filtered by the integer. Thin wrappers pass JSON work to Newtonsoft.Json.
 * ForeachListItem visits a list one item at a time: each item's handler moves the walk on by
 * calling the supplied next action, and the final action runs once the list is used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelneTro.DeviceManagerTool
{
    public static class EnumHelper
    {
        /// <summary>
        /// Gets the DescribeAttribute text on the property, or the property's own name when it has
        /// no such attribute.
        /// </summary>
        public static string GetText(this System.Reflection.PropertyInfo data)
        {
            string retStr = data.Name;
            DescribeAttribute txtAtt = (DescribeAttribute)System.Attribute.GetCustomAttribute(data, typeof(DescribeAttribute));
            if (txtAtt != null)
            {
                retStr = txtAtt.Text;
            }

            return retStr;
        }

        public static string GetEnumDesc(this Enum data)
        {
            string reStr = data.ToString();
            // A value that is not a single named member, such as a cast number whose ToString
            // gives "99", matches no member. GetMember then returns an empty array, so the plain
            // ToString text is returned.
            if (data.GetType().GetMember(data.ToString()) != null && data.GetType().GetMember(data.ToString()).Length > 0)
            {
                // Only the first matching member and its first DescribeAttribute are used, and
                // inherited attributes are not searched.
                var attrs = data.GetType().GetMember(data.ToString()).FirstOrDefault().GetCustomAttributes(typeof(DescribeAttribute), false);
                if (attrs.Length > 0)
                    return (attrs[0] as DescribeAttribute).Text;
            }
            return reStr;
        }
        public static string GetText(this Enum data)
        {
            return GetEnumDesc(data);
        }

        /// <summary>
        /// 转换枚举到TupleList
        /// </summary>
        /// <param name="enumType">枚举类型</param>
        /// <param name="filter">过滤条件,当filter==null时,将全部枚举成员转换到List中,否则以filter方法过滤条件为准</param>
        /// <returns></returns>
        public static List<Tuple<int, string>> ConvertTupleList(Type enumType, Func<int, bool> filter = null)
        {
            List<Tuple<int, string>> retList = new List<Tuple<int, string>>();

            // Each boxed value is unboxed with (int), so the enum's underlying type must be int;
            // otherwise the cast throws InvalidCastException. The filter receives that integer,
            // and the output order follows Enum.GetValues.
            Array array = Enum.GetValues(enumType);
            foreach (var item in array)
            {
                if (filter == null || filter((int)item))
                {
                    retList.Add(new Tuple<int, string>((int)item, ((Enum)item).GetEnumDesc()));
                }
            }
            return retList;
        }

        /// <summary>
        /// 转换枚举到TupleList
        /// </summary>
        /// <param name="enumType">枚举类型</param>
        /// <param name="filter">过滤条件,当filter==null时,将全部枚举成员转换到List中,否则以filter方法过滤条件为准</param>
        /// <returns></returns>
        public static List<Tuple<string, string>> ConvertTupleList2(Type enumType, Func<int, bool> filter = null)
        {
            List<Tuple<string, string>> retList = new List<Tuple<string, string>>();

            Array array = Enum.GetValues(enumType);
            foreach (var item in array)
            {
                if (filter == null || filter((int)item))
                {
                    // Same pairs as ConvertTupleList, but the key is the decimal text of the
                    // integer, for example "3".
                    retList.Add(new Tuple<string, string>(((int)item).ToString(), ((Enum)item).GetEnumDesc()));
                }
            }
            return retList;
        }

        /// <summary>
        /// 转换枚举到List<KeyValuePair<int,string>>
        /// </summary>
        /// <param name="enumType">枚举类型</param>
        /// <param name="filter">过滤条件,当filter==null时,将全部枚举成员转换到List中,否则以filter方法过滤条件为准</param>
        /// <returns></returns>
        public static List<KeyValuePair<int, string>> ConvertEnumList(Type enumType, Func<int, bool> filter = null)
        {
            List<KeyValuePair<int, string>> retList = new List<KeyValuePair<int, string>>();

            Array array = Enum.GetValues(enumType);
            foreach (var item in array)
            {
                if (filter == null || filter((int)item))
                {
                    // Same mapping again, produced as KeyValuePair entries with the integer as Key
                    // and the description as Value.
                    retList.Add(new KeyValuePair<int, string>((int)item, ((Enum)item).GetEnumDesc()));
                }
            }
            return retList;
        }

        /// <summary>
        /// 将对象转换为JSON
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJsonV2(this Object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 将JSON转换为对象
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T ToObjectV2<T>(this string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 将JSON转换为JArray
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static JArray ToJArray(this string json)
        {
            // JArray.Parse throws when the text is not a JSON array; ToJObject below behaves the
            // same way for a non-object.
            return JArray.Parse(json);
        }

        /// <summary>
        /// 将JSON转换为JObject
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static JObject ToJObject(this string json)
        {
            return JObject.Parse(json);
        }

        /// <summary>
        /// ForeachListItem
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="tItemList">列表</param>
        /// <param name="tItemAction">action (item,next)=>{doSomething;next();}</param>
        /// <param name="finalAction"></param>
        public static void ForeachListItem<TItem>(this List<TItem> tItemList, Action<TItem, Action> tItemAction, Action finalAction)
        {
            // The walk starts at index 0 with no next action; the core builds that action when it
            // handles the first item.
            ForeachListItemCore(tItemList, tItemAction, finalAction);
        }

        static void ForeachListItemCore<TItem>(List<TItem> tItemList, Action<TItem, Action> tItemAction, Action finalAction, Action nextTItemAction = null, int itemIndex = 0)
        {
            // A null list, an empty list or an index past the end all end the walk by calling
            // finalAction, so for an empty list it runs at once.
            if (tItemList != null && tItemList.Count > 0 && itemIndex >= 0 && itemIndex < tItemList.Count)
            {
                var tItem = tItemList[itemIndex];
                // The next action is built only on the first step and is then passed to every
                // later step, so all steps share one closure and its captured itemIndex.
                if (nextTItemAction == null)
                {
                    nextTItemAction = () =>
                    {
                        var context = System.Threading.SynchronizationContext.Current;
                        // When the thread has no context, a plain SynchronizationContext is
                        // installed; its Post queues the callback to the thread pool.
                        if (context == null)
                        {
                            context = new System.Threading.SynchronizationContext();
                            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                        }
                        // The advance is posted rather than called directly, so the next handler
                        // runs after the current call returns instead of deeper on the same stack.
                        context.Post(state =>
                        {
                            // ++itemIndex increments the index captured from the first call. For
                            // example, 0 becomes 1 on the first next() and 2 on the second, and
                            // the walk resumes at that position.
                            ForeachListItemCore(tItemList, tItemAction, finalAction, nextTItemAction, ++itemIndex);
                        }, null);
                    };
                }
                // If the handler is null, nothing ever calls next, so the walk stops at this item
                // and finalAction does not run.
                if (tItemAction != null)
                    tItemAction(tItem, nextTItemAction);
            }
            else
            {
                if (finalAction != null)
                    finalAction();
            }
        }
    }
}
