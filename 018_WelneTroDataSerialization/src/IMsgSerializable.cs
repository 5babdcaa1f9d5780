namespace WelneTro.DataSerialization
{
    /// <summary>
    /// 可序列化到消息中的对象, 数据直接写在消息流中(无长度前缀)
    /// </summary>
    public interface IMsgSerializable
    {
        /// <summary>
        /// 转换为字节数组
        /// </summary>
        /// <returns></returns>
        byte[] ToBytes();

        /// <summary>
        /// 从消息字节数组的position处读取本对象, 并将position移到读过的数据之后
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        void InitFromBytes(byte[] buffer, ref int position);
    }
}
