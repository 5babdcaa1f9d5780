namespace LanraBex.DataTest
{
    /// <summary>
    /// 服务器返回的串口状态值，这两种状态的串口是已创建的虚拟串口
    /// </summary>
    public enum ValueType
    {
        SerialPortFindIndex,
        SerialPortLookingIndex
    }
}
