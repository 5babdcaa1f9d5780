/*
 * Keeps one registry from command ID to Serializer and uses it to turn message bags into framed
 * bytes and body bytes back into bags. The registry is filled when the singleton is first touched:
 * each assembly listed in Config/MessageConfig.xml is loaded and its concrete Serializer types are
 * instantiated. ToBytes frames a packet as header, serializer-written body and a four-byte check
 * code, patching the header's length field once the body size is known. ParseBody only dispatches
 * to the serializer for the header's command ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using LanraBex.Helper;

namespace LanraBex.Message
{
    /// <summary>
    /// 序列化器管理
    /// </summary>
    public class SerializerManager
    {
        /// <summary>
        /// The static constructor of this holder runs only on first access to Singleton, so loading
        /// happens lazily and the runtime runs it once even under concurrent first access.
        /// </summary>
        class Nested
        {
            //实例化实例
            public static readonly SerializerManager Singleton;

            static Nested()
            {
                Singleton = new SerializerManager();
            }
        }

        //单例对象
        public static SerializerManager Singleton
        {
            get { return Nested.Singleton; }
        }

        /// <summary>
        /// Filled only during construction. Each command ID maps to one serializer instance, and
        /// one instance may serve several IDs.
        /// </summary>
        protected Dictionary<int, Serializer> _dicSerializers = new Dictionary<int, Serializer>();

        //私有构造函数
        private SerializerManager()
        {
            InitDefaultSerializer();
        }        

        //载入默认序列化器
        protected virtual void InitDefaultSerializer()
        {
            string filename = AppDomain.CurrentDomain.BaseDirectory + "/Config/MessageConfig.xml";
            // A missing file leaves the registry empty, so every later ToBytes and ParseBody call
            // logs and returns null.
            if (File.Exists(filename))
            {
                XElement root = null;
                try
                {
                    // A malformed file is logged and leaves root null, so loading stops with no
                    // serializers registered.
                    root = XElement.Load(filename);
                }
                catch
                {
                    TestHelper.WriteLog(string.Format("读取消息配置文件失败：{0}",filename));
                }
                if (root == null)
                {
                    return;
                }

                Assembly assembly = null;
                //遍历加载消息序列化
                foreach (XElement ele in root.Elements("dll"))
                {
                    var dllName = ele.Attribute("FileName").Value;
                    try
                    {
                        var filepath = AppDomain.CurrentDomain.BaseDirectory + "/" + dllName;
                        try
                        {
                            assembly = Assembly.LoadFrom(filepath);
                        }
                        catch (FileLoadException ex)
                        {
                            TestHelper.WriteLog(string.Format("载入Dll{0}失败:{1},{2},{3}", filepath, ex.Message, ex.Source, ex.FileName));
                        }
                        catch (Exception ex)
                        {
                            TestHelper.WriteLog(string.Format("载入Dll{0}失败:{1},{2}", filepath, ex.Message, ex.Source));
                        }

                        try
                        {
                            if (assembly != null)
                            {
                                foreach (Type type in assembly.GetTypes())
                                {
                                    // Only concrete subclasses with a public parameterless
                                    // constructor are created, one instance per type.
                                    if (typeof(Serializer).IsAssignableFrom(type) && type != typeof(Serializer) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                                    {
                                        object obj = Activator.CreateInstance(type);
                                        if (obj != null)
                                        {
                                            Serializer serializer = obj as Serializer;
                                            if (serializer != null)
                                            {
                                                foreach (int cmdID in serializer.SerializeCommandIDs)
                                                {
                                                    // Add throws on a command ID that is already
                                                    // registered; the catch below logs it and skips the
                                                    // remaining types of that assembly.
                                                    _dicSerializers.Add(cmdID, serializer);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TestHelper.WriteLog(string.Format("创建类型失败:{0}", ex.Message));
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 根据需要序列化的消息包，将其序列化成标准的安防通讯字节数组
        /// </summary>
        /// <param name="bag"></param>
        /// <returns></returns>
        public virtual byte[] ToBytes(LanraBexMessageBag bag)
        {
            Serializer serializer;

            byte[] bytes, headBytes, bodyBytes;
            int checkLen = 4; //校验码字节数组长度
            //查找消息包对应序列化器
            if (!_dicSerializers.TryGetValue(bag.Head.CommandID, out serializer))
            {
                TestHelper.WriteLog("没有找到指定的序列化器。消息命令码：" + bag.Head.CommandID);
                return null;
            }

            MemoryStream stream = new MemoryStream(); //创建流

            //头部信息
            headBytes = bag.Head.ToBytes();
            //将请求包转换成字节
            serializer.ToBytes(bag, stream);

            // The head bytes were taken before the body existed, so their length field is patched
            // below.
            bodyBytes = stream.ToArray();
            //开辟新的字节数组(消息头+内容+校验码)
            bytes = new byte[headBytes.Length + bodyBytes.Length+ checkLen];

            //消息头字节拷贝到新数组
            Buffer.BlockCopy(headBytes, 0, bytes, 0, headBytes.Length);

            //消息内容字节拷贝到新数组
            Buffer.BlockCopy(bodyBytes, 0, bytes, headBytes.Length, bodyBytes.Length);

            // The body size alone, without header or check code, is stored on the head and then
            // written into the four header bytes ending at HeadLength.
            bag.Head.DataLength = bodyBytes.Length;

            //重新设置整个包的长度
            Buffer.BlockCopy(ParseUtility.GetBytes(bag.Head.DataLength), 0, bytes, MessageHead.HeadLength - 4, checkLen);

            // 计算校验码
            bag.CheckCode = ParseUtility.CalcCheckCode(bytes);
            // The sum runs over the whole array while its last four bytes are still zero, so it
            // equals the sum of the header and body bytes; the result is also kept on the bag.
            byte[] checkBytes = ParseUtility.GetBytes(bag.CheckCode);
            // 拷贝到校验位
            Buffer.BlockCopy(checkBytes, 0, bytes, bytes.Length - checkLen, checkLen);

            // Example: a 10-byte body yields headBytes.Length + 10 + 4 bytes, with 10 in the
            // length field.
            return bytes;
        }

        /// <summary>
        /// 解析字节数组内容，还原成消息包。不包含命令码
        /// </summary>
        /// <param name="head"></param>
        /// <param name="bodyBytes"></param>
        /// <returns></returns>
        public virtual LanraBexMessageBag ParseBody(MessageHead head, byte[] bodyBytes)
        {
            
            Serializer serializer;
            //查找消息包对应序列化器
            if (_dicSerializers.TryGetValue(head.CommandID, out serializer))
            {
                // Dispatch uses head.CommandID alone; an unregistered ID is logged and yields
                // null.
                return serializer.ParseBody(head, bodyBytes);
            }
            TestHelper.WriteLog("找不到消息序列化器");
            return null;
        }
    }
}
