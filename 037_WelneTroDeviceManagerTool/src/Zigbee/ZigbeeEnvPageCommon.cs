/*
 * Enums for the Zigbee environment page. The leak state and sensitivity members carry a
 * DescribeAttribute whose Text is the label shown to the user. Their explicit numbers tie each
 * label to a numeric code, so a code of 2 maps to Offline and its wire-break alarm text.
 */
using System;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// 漏水状态
    /// </summary>
    public enum LeakwaterState
    {
        /// <summary>
        /// 不漏水
        /// </summary>
        [DescribeAttribute(Text = "正常")]
        NotLeakwater=0,

        /// <summary>
        /// 漏水
        /// </summary>
        [DescribeAttribute(Text = "漏水告警")]
        Leakwater=1,

        /// <summary>
        /// This state has no doc comment, but its label marks it as the disconnected alarm.
        /// </summary>
        [DescribeAttribute(Text = "断线告警")]
        Offline = 2

    }


    /// <summary>
    /// 灵敏度
    /// </summary>
    public enum Sensitivity 
    {
         /// <summary>
         /// Sensitivity codes run from 0 (lowest) to 4 (highest).
         /// </summary>
         [DescribeAttribute(Text = "极低")]
         ExtremelyLow = 0,

         [DescribeAttribute(Text = "低")]
         Low = 1,

         [DescribeAttribute(Text = "中")]
         Middle = 2,

         [DescribeAttribute(Text = "高")]
         High = 3,

         [DescribeAttribute(Text = "极高")]
         ExtremelyHigh = 4

    }

    /// <summary>
    /// 点值显示类型
    /// </summary>
    public enum PointValueShowType
    {
        /// <summary>
        /// Only Default is numbered explicitly, so Version, Model and Timestamp take 1, 2 and 3.
        /// </summary>
        Default = 0,
        Version,
        Model,
        Timestamp
    }
}
