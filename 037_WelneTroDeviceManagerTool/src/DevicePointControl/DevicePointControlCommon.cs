using System;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// 设备点控件需要验证计算时调用的委托函数,注意：如果写验证代码可能是异步的，验证完成后需要调用action委托返回验证结果
    /// </summary>
    /// <param name="value">设备点的值</param>
    /// <param name="action">验证完成后接收验证结果的委托</param>
    public delegate void PointValueVerifyAction(object value,Action<bool> action);
}
