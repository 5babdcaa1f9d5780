using System.IO;
using LanraBex.Helper;
namespace LanraBex.Message
{
    /// <summary>
    /// LanraBex.Message.Serializer 序列化工具，可以完成正向和反向序列化过程，每一个Command实体都具有唯一的序列化工具类
    /// </summary>
    public abstract class Serializer
    {
        #region 属性

        /// <summary>
        /// 此序列化程序要序列化的所有指令集
        /// </summary>
        public abstract int[] SerializeCommandIDs { get; }
        #endregion

        /// <summary>
        /// 将字节数组序列化为消息对象
        /// </summary>
        /// <param name="head">消息头</param>
        /// <param name="bodyBytes">业务数据</param>
        /// <returns>消息包</returns>
        virtual public LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            //组装一个空的Bag
            LanraBexMessageBag msgBag = new LanraBexMessageBag(head);
            // The base implementation ignores bodyBytes and returns a bag carrying only the head.
            // Subclasses override it to read the body.
            return msgBag;
        }

        /// <summary>
        /// 将消息对象转化为字节数组
        /// </summary>
        /// <param name="bag">消息包</param>
        /// <param name="stream">写入的流</param>
        virtual public void ToBytes(LanraBexMessageBag bag,Stream stream)
        {
        }
    }
}
