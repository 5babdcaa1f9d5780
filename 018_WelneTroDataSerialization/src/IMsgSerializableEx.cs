namespace WelneTro.DataSerialization
{
    /// <summary>
    /// 带对象类型ID的可序列化对象, 读取时按类型ID创建具体的子类对象
    /// </summary>
    public interface IMsgSerializableEx : IMsgSerializable
    {
        /// <summary>
        /// 对象类型ID
        /// </summary>
        int ObjectTypeID { get; }
    }
}
