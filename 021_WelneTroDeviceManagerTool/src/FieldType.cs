using System;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 字段类型
    /// </summary>
    public enum FieldType
    {
        //整数类型
        Byte = 0x00,        //非负
        UShort = 0x01,      //非负
        Short = 0x02,       //有符号
        UInt = 0x03,        //非负
        Int = 0x04,         //有符号
        ULong = 0x05,        //非负
        Long = 0x06,         //有符号

        //浮点类型
        Float = 0x07,
        Double = 0x08,

        //字符串类型       
        String = 0x09,        //字符串型

        //布尔类型
        Bool = 0x0A,            //布尔型

        //特殊类型
        IP = 0x0B,              //IP型
        MAC = 0x0C,             //MAC型
        Bytes = 0x0D,           //字节数组

        //特定格式输出
        Model = 0x0E,           //规格型
        ModelString = 0x0F,     //规格描述
        Version = 0x10,         //版本号 

        //泛型格式对应
        Baudrate = 0x11,         //波特率字符与代码的转换
        /// <summary>
        /// The explicit codes 0x00 to 0x12 give these values; renumbering changes what any stored
        /// or exchanged codes mean.
        /// </summary>
        Divide = 0x12,          //除法

        //调用方使用的其它写法（同一类型的别名）
        UInt16 = UShort, Ushort = UShort, USHORT = UShort, UINT16 = UShort, _16Bit = UShort,
        Int16 = Short,
        UInt32 = UInt, UINT32 = UInt, UINT = UInt, DWord = UInt, UnsignedInt = UInt, _32Bit = UInt,
        Int32 = Int, int32 = Int, INT = Int, SINT32 = Int, _32BitSigned = Int,
        Real = Float,
        BOOL = Bool
    }
}
