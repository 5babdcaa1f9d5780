namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Modbus 功能码（SyncModbusCmd 的 nModbusFunCode）
    /// </summary>
    public enum ModbusFunCode
    {
        ReadHoldingRegisters = 0x03,   //读保持寄存器
    }

    /// <summary>
    /// 动态库（KonNaDAPI）命令返回码：0 表示成功，错误码见 LanraBex.DeviceAPI.CmdResultCode
    /// </summary>
    public enum KonNaDAPIError
    {
        KND_SUCCESS = 0,
    }

    /// <summary>
    /// 设备型号ID
    /// </summary>
    public enum Model
    {
        LoraWuXian = 13091,            //LORA无线转换器（主界面的 LoRa 面板）
    }

    /// <summary>
    /// 设备点显示格式（DevicePointModel.DevicePointDisplayFormat）：1=IP 2=机型 3=版本号 5=恢复参数配置，
    /// 其它为查表或原样显示
    /// </summary>
    public enum DataFormat
    {
        Normal = 0,
        IP = 1,
        Model = 2,
        Version = 3,
        FloatIEEE754_LW = 4,           //IEEE754浮点，低字在前（占两个地址，不与同址点重复编组）
        Restore = 5,
        V32_UINT32 = 6,                //32位无符号数按波特率选择编辑（设置对话框用 BaudRateDevicePointControl）

        //设置对话框使用的名称（ShowFormat）
        IP_PORT_UINT32 = IP,           //32位无符号数按IP显示与编辑
    }

    /// <summary>
    /// 设备型号标志位（DeviceModelInfo.Flag，取自动态库的设备配置）：bit0 子设备，bit6 支持UDP
    /// </summary>
    [System.Flags]
    public enum DeviceFlagEnum
    {
        Multi = 1 << 1,                //可挂接级联子设备（主界面显示“搜索”子设备）
    }

    /// <summary>
    /// 串口服务器透传命令码（C2000API.SendDataToC2000），与 LanraBex.Windows 的预置命令对话框所用相同
    /// </summary>
    public enum CommandType
    {
        SetPresetCommmand = 0xFF03,    //设置一个串口的预置命令
        GetPresetCommmand = 0xFF41,    //读取一个串口的预置命令
    }

    /// <summary>
    /// 设备点类别（DevicePointModel.DevicePointClassId，点表第3列）：20 开关量，22 数值，21/23 模拟量，24 时间
    /// </summary>
    public enum ControlType
    {
        Digital = 20,
        Float = 21,
        Int = 22,
        AnalogValue = 23,
        DateTime = 24,
    }

    /// <summary>
    /// 串口类型（DeviceComWorkType.xml 中的 232/485/422）
    /// </summary>
    public enum ComWorkType_e
    {
        RS232 = 1,
        RS485 = 2,
        RS422 = 3,
    }

    /// <summary>
    /// 4G IO 设备的上报协议（_4GIODeviceInfo.ProtocolType）：0 为Socket（默认），1 为MQTT
    /// </summary>
    public enum ProtocolTypeEnum
    {
        SOCKET = 0,
        MQTT = 1,
    }

    /// <summary>
    /// 安装驱动应答的状态位（应答头StatusID）：Reset=需重启电脑生效
    /// </summary>
    public enum InstallDriverResult
    {
        Reset = 0x8000,
    }

    /// <summary>
    /// 初始化驱动应答的状态位（应答头StatusID）：Reset=需重启电脑生效
    /// </summary>
    public enum InitDriverResult
    {
        Reset = 0x8000,
    }

    /// <summary>
    /// 卸载驱动应答的状态位（应答头StatusID）：Reset=需重启电脑生效
    /// </summary>
    public enum UnloadDriverResult
    {
        Reset = 0x8000,
    }

    /// <summary>
    /// 串口服务器型号ID（设置窗口按型号选页面）
    /// </summary>
    public enum E_Model : uint
    {
        MODEL_UDEV_COM_B = 789,       //数据分发型号（0x0315），串口页为数据分发页
        CJ_MODBUS_3 = 0x1112,         //CJ08B06K23数据采集器，网络参数扩展区为其Modbus参数，有单独的Modbus设置页
    }

    /// <summary>
    /// 串口服务器Socket工作模式（SocketParameters.WorkMode，同GeneralDeviceComInfoPage的工作方式列表）
    /// </summary>
    public enum E_WorkMode : byte
    {
        TCPServer = 1,
    }
}

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// D2000系列设备的型号ID（264字节参数块的设备，_264SubDeviceSettingPage按它选择串口选项和主机配置）。
    /// 本仓库没有给出这些型号的ID：成员按声明顺序取值，只保持页面比较所依赖的次序
    /// （输入设备在InputDeviceMax及以下，H264G_1至H264G_3连续，编码器在Encoder及以上）。
    /// </summary>
    public enum D2000_DeviceType
    {
        InputDeviceMax,
        H264G_1,
        H264G_2,
        H264G_3,
        H384G_2,
        Treater,
        Encoder,
    }
}
