/*
 * Serves command ID 7. ParseBody always reads one 32-bit int, then four more only when the
 * header's error code is not IllegalOperation, so the bag holds either one or five ints. ToBytes
 * writes just the first item.
 */
using System.IO;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 以太网状态查询响应消息
    /// </summary>
    public class MessageSerializer0007 : Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get
            {
                return new int[] { (0x0000 << 16 | 0x0007) };
            }
        }

        public override Message.LanraBexMessageBag ParseBody(Message.MessageHead head, byte[] bodyBytes)
        {
            Message.LanraBexMessageBag result = new Message.LanraBexMessageBag(head);
            int pos = 0;
            result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));//请求类型
            // With IllegalOperation in the head the body is taken to carry only the first field,
            // so reading stops after it.
            if (head.ErrorCode != LanraBex.Message.ResponseResult.IllegalOperation)
            {
                result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));//SnId
                result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));//服务器Id
                result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));//备服务器Id
                result.MessageData.Add(Message.ParseUtility.ReadInt32(bodyBytes, ref pos));//动态配置表版本
            }
            return result;
        }

        public override void ToBytes(Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // MessageData[0] must be a boxed int.
            Message.ParseUtility.WriteObject(stream, (int)bag.MessageData[0]);
        }
    }
}
