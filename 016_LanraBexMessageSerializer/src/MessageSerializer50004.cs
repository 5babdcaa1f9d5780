/*
 * Decodes the list of all config file names: a count, then that many strings, with the directory
 * entries "." and ".." dropped. Read errors are logged rather than thrown, so the caller always
 * receives a bag, possibly a partial one. Encoding defers to the Serializer base.
 */
using System;
using System.IO;
using LanraBex.Entity;
using LanraBex.Message;
namespace LanraBex.MessageSerializer
{
    // 处理10(F+5)0004消息
    public class MessageSerializer50004 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { (int)LanraBexCommand.QueryAllConfigName_Feedback }; }
        }

        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag bag = new LanraBexMessageBag(head);
            int scanIndex = 0;
            try
            {
                int count = ParseUtility.ReadInt32(bodyBytes, ref scanIndex);
                for (int i = 0; i < count; i++)
                {
                    String name = ParseUtility.ReadString(bodyBytes, ref scanIndex);
                    // Because of this filter, the bag can hold fewer names than count.
                    if (name != "." && name != "..")
                        bag.MessageData.Add(name);
                }
            }
            catch (Exception e)
            {
                // Any exception from the reads ends parsing; names collected before it remain in
                // the returned bag.
                Helper.TestHelper.WriteLog("获取服务器上所有配置文件的名称出错，原因：" + e.Message);
            }
            return bag;
        }
        public override void ToBytes(LanraBexMessageBag bag, System.IO.Stream stream)
        {
            base.ToBytes(bag, stream);
        }
    }
}
