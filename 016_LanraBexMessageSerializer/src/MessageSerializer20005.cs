/*
 * Decodes a command 131077 body into a dictionary of camera status entries keyed by C2000 port,
 * and encodes a bag by writing the string form of its first data item. ParseBody reads a count,
 * then that many fixed-layout records, all through one advancing index.
 */
using System.Collections.Generic;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.MessageSerializer
{
    /// <summary>
    /// 写卡模块软件发送摄像头在线检测信息
    /// </summary>
    public class MessageSerializer20005 : LanraBex.Message.Serializer
    {
        public override int[] SerializeCommandIDs
        {
            get { return new int[] { 131077 }; }
        }

        public override LanraBex.Message.LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            LanraBexMessageBag messageBag = new LanraBexMessageBag(head);
            // Each Read call advances index, so the reads must follow the wire order.
            int index = 0;
            //摄像头个数
            int cameraCount = ParseUtility.ReadInt32(bodyBytes, ref index);
            Dictionary<int, LanraBexStatusInfo> cameraList = new Dictionary<int, LanraBexStatusInfo>();
            // A zero or negative count still adds an empty dictionary to the bag.
            if (cameraCount > 0)
            {
                for (int i = 0; i < cameraCount; i++)
                {
                    //摄像头对应的C2000端口
                    int c2000Port = LanraBex.Message.ParseUtility.ReadInt16(bodyBytes, ref index);
                    int coms = LanraBex.Message.ParseUtility.ReadInt32(bodyBytes, ref index);
                    // This value is discarded but must be read to keep index aligned.
                    LanraBex.Message.ParseUtility.ReadInt32(bodyBytes, ref index);
                    // Fixed 40-byte GBK field; trailing NUL padding is trimmed.
                    string ip = System.Text.Encoding.GetEncoding("GBK").GetString(LanraBex.Message.ParseUtility.ReadByteArray(bodyBytes, ref index, 40)).Trim('\0');
                    int port = LanraBex.Message.ParseUtility.ReadInt32(bodyBytes, ref index);
                    // On a repeated C2000 port the first record wins; later ones are still
                    // consumed.
                    if (!cameraList.ContainsKey(c2000Port))
                    {
                        LanraBexStatusInfo comInfo = new LanraBexStatusInfo();
                        comInfo.IP = ip;
                        comInfo.Port = port;
                        comInfo.Status = 1;
                        // For coms 3 this gives "COM3".
                        comInfo.LanraBex = "COM" + coms;
                        comInfo.C2000Com = c2000Port.ToString();
                        cameraList.Add(c2000Port, comInfo);
                    }
                }
            }
            messageBag.MessageData.Add(cameraList);
            return messageBag;
        }

        public override void ToBytes(LanraBex.Message.LanraBexMessageBag bag, System.IO.Stream stream)
        {
            // With no data, nothing is written to the stream.
            if (bag.MessageData.Count > 0)
            {
                LanraBex.Message.ParseUtility.WriteObject(stream, bag.MessageData[0].ToString());
            }
        }
    }
}
