namespace WelneTro.DataSerialization
{
    /// <summary>
    /// 可序列化的数据对象, 在消息中以带长度前缀的字节数组存放
    /// </summary>
    public interface IDataSerializable
    {
        /// <summary>
        /// 转换为字节数组
        /// </summary>
        /// <returns></returns>
        byte[] ToBytes();

        /// <summary>
        /// 从本对象的整段数据初始化
        /// </summary>
        /// <param name="data"></param>
        void InitFromBytes(byte[] data);
    }
}
