/*
 * Converts between numeric ethnic-group codes and their Chinese names in both directions, using
 * two dictionaries built once in the static constructor. The code-to-name table is written out by
 * hand, and the name-to-code table is derived from it, so a new entry added to the first table
 * updates both lookups. Unknown codes and unknown names fall back to code 57 and its name.
 */
using System.Collections.Generic;

namespace WelneTro
{
    public static class NationConvertService
    {
        private static Dictionary<int, string> s_nationCodeNameDic;
        private static Dictionary<string, int> s_nationNameCodeDic;

        static NationConvertService()
        {
            s_nationCodeNameDic = new Dictionary<int, string>
                        {
                            {1, "汉族"},
                            {2, "蒙古族"},
                            {3, "回族"},
                            {4, "藏族"},
                            {5, "维吾尔族"},
                            {6, "苗族"},
                            {7, "彝族"},
                            {8, "壮族"},
                            {9, "布依族"},
                            {10, "朝鲜族"},
                            {11, "满族"},
                            {12, "侗族"},
                            {13, "瑶族"},
                            {14, "白族"},
                            {15, "土家族"},
                            {16, "哈尼族"},
                            {17, "哈萨克族"},
                            {18, "傣族"},
                            {19, "黎族"},
                            {20, "傈僳族"},
                            {21, "佤族"},
                            {22, "畲族"},
                            {23, "高山族"},
                            {24, "拉祜族"},
                            {25, "水族"},
                            {26, "东乡族"},
                            {27, "纳西族"},
                            {28, "景颇族"},
                            {29, "柯尔克孜"},
                            {30, "土族"},
                            {31, "达斡尔族"},
                            {32, "仫佬族"},
                            {33, "羌族"},
                            {34, "布朗族"},
                            {35, "撒拉族"},
                            {36, "毛南族"},
                            {37, "仡佬族"},
                            {38, "锡伯族"},
                            {39, "阿昌族"},
                            {40, "普米族"},
                            {41, "塔吉克族"},
                            {42, "怒族"},
                            {43, "乌孜别克族"},
                            {44, "俄罗斯族"},
                            {45, "鄂温克族"},
                            {46, "德昂族"},
                            {47, "保安族"},
                            {48, "裕固族"},
                            {49, "京族"},
                            {50, "塔塔尔族"},
                            {51, "独龙族"},
                            {52, "鄂伦春族"},
                            {53, "赫哲族"},
                            {54, "门巴族"},
                            {55, "珞巴族"},
                            {56, "基诺族"},
                            {57, "其他"},
                            {58, "外国血统"}
                        };

            // The reverse map is built by inverting the forward one; if two codes shared a name,
            // only one of them would keep it, and the other would be skipped instead of making Add
            // throw.
            s_nationNameCodeDic = new Dictionary<string, int>();
            foreach (var nameVal in s_nationCodeNameDic)
            {
                if (!s_nationNameCodeDic.ContainsKey(nameVal.Value))
                {
                    s_nationNameCodeDic.Add(nameVal.Value, nameVal.Key);
                }
            }
        }

        /// <summary>
        /// Returns the name for a code; for example, 3 gives 回族, while any code outside 1 to 58,
        /// such as 0 or 99, gives 其他, the same text as code 57.
        /// </summary>
        public static string NationNameFromCode(int nationCode)
        {
            string strVal;
            if (!s_nationCodeNameDic.TryGetValue(nationCode, out strVal))
            {
                strVal = "其他";
            }
            return strVal;
        }

        /// <summary>
        /// Matches the string exactly, so a name must equal the table text character for character;
        /// an unmatched name returns 57, and a null name makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static int NationCodeFromName(string nationName)
        {
            int intVal;
            if (!s_nationNameCodeDic.TryGetValue(nationName, out intVal))
            {
                intVal = 57; //其他
            }
            return intVal;
        }
    }
}
