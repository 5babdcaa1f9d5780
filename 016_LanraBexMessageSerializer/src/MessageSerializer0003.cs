/*
 * Claims command ID 3 and overrides only the ID list, so the base Message.Serializer handles
 * parsing and writing.
 */
namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 嵌入式网关软件MAC地址报告响应消息
    /// </summary>
    public class MessageSerializer0003 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0003) };
            }
        }
    }
}
