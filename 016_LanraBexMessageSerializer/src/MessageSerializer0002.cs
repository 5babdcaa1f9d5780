/*
 * Claims command ID 2 and leaves all parsing and writing to the base Message.Serializer,
 * overriding nothing else.
 */
namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 设置数据通道响应消息
    /// </summary>
    public class MessageSerializer0002 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0002) };
            }
        }
    }
}
