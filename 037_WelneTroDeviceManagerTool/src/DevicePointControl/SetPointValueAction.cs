using System;
using WelneTro.DeviceManagerTool.DevicePointControl;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// 设置点位值委托
    /// </summary>
    /// <param name="value">值</param>
    /// <param name="action">回调函数</param>
    public delegate void SetPointValueAction(object value, Action<bool> action);
}
