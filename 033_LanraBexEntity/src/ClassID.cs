using System;

namespace LanraBex.Entity
{
    //构造树形列表缩减
    public enum ClassID
    {
        /// <summary>
        /// Values are set explicitly, so reordering these members does not change their numbers.
        /// </summary>
        Root = 0,
        Server = 1,
        DeviceGroup = 2,
        Device = 3,
        FixedDeviceGroup = 4,
        /// <summary>
        /// 已连接未创建的设备分组（每个服务器下一个）
        /// </summary>
        Device_C2000_Transparent = 5,
        Channel = 6,

        // 同一类型在各处使用的其他名称
        RootNode = Root,
        SERVER = Server,
        Directory = DeviceGroup,
        CLASS_CONTROL_GROUP = DeviceGroup,
        BaseDeviceObject = DeviceGroup,
        DEVICE = Device,
        device = Device,
        BaseDevice = Device,
        DeviceInfo = Device,
        CLASS_CONTROL_VIEW = Device,
        UnknownDevice = Device_C2000_Transparent,
        AllDevices = Device_C2000_Transparent,
    }

    /// <summary>
    /// ClassID 扩展方法
    /// </summary>
    public static class ClassIDExtension
    {
        /// <summary>
        /// 判断类型是否为 parent 或其子类型，同 BaseNameObject.IsObjectFrom
        /// </summary>
        public static bool IsObjectFrom(this ClassID child, ClassID parent)
        {
            return BaseNameObject.IsObjectFrom(child, parent);
        }
    }

    /// <summary>
    /// 字段类型
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Byte类型
        /// </summary>
        Byte,
        /// <summary>
        /// UShort类型
        /// </summary>
        UShort,
        /// <summary>
        /// Short类型
        /// </summary>
        Short,
        /// <summary>  
        /// UInt类型
        /// </summary>
        UInt,
        /// <summary>
        /// Int类型
        /// </summary>
        Int,
        /// <summary>  
        /// ULong类型
        /// </summary>
        ULong,
        /// <summary>
        /// Long类型
        /// </summary>
        Long,
        /// <summary>
        /// Float类型
        /// </summary>
        Float,
        /// <summary>
        /// Double类型
        /// </summary>
        Double,
        /// <summary>
        /// 字符串类型
        /// </summary>
        String,
        /// <summary>
        /// 布尔类型
        /// </summary>
        Bool,
        /// <summary>
        /// IP类型
        /// </summary>
        IP,
        /// <summary>
        /// MAC类型
        /// </summary>
        MAC,
        /// <summary>
        /// Byte数组类型
        /// </summary>
        Bytes,
        /// <summary>
        /// 型番类型
        /// </summary>
        Model,
        /// <summary>
        /// 型番字符串类型
        /// </summary>
        ModelString,
        /// <summary>
        /// 版本号类型
        /// </summary>
        Version,
        /// <summary>
        /// 波特率类型
        /// </summary>
        Baudrate,
        /// <summary>
        /// 分割线
        /// </summary>
        Divide,
        // 设置处理类(LanraBex.Windows.Setting)使用的其他写法，与上面的成员同值
        Int32 = Int,
        INT32 = Int,
        INT = Int,
        FTI32 = Int,
        Int32_T = Int,
        Byte4 = Int,
        UInt32 = UInt,
        UINT32 = UInt,
        UINT = UInt,
        UInt32_T = UInt,
        FTU32 = UInt,
        DWORD = UInt,
        Dword = UInt,
        T_UINT4 = UInt,
        Int16 = Short,
        FTI16 = Short,
        WORD = UShort,
    }

}
