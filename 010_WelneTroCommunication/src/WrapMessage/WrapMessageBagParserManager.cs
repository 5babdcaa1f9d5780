using System;
using System.Collections.Generic;

namespace WelneTro.Communication.WrapMessage
{
    /// <summary>
    /// 包装协议消息解析器管理: 第一次读取SingleInstance时, 通过反射找出本程序集里所有的包装协议消息解析器
    /// </summary>
    public class WrapMessageBagParserManager
    {
        private Dictionary<int, IWrapMessageBagParser> m_wrapMessageBagParserDic;
        private static readonly object s_lock = new object();
        private static WrapMessageBagParserManager s_wrapMessageBagParserManager;

        /// <summary>
        /// 单例
        /// </summary>
        public static WrapMessageBagParserManager SingleInstance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_wrapMessageBagParserManager == null)
                    {
                        s_wrapMessageBagParserManager = new WrapMessageBagParserManager();
                    }
                }
                return s_wrapMessageBagParserManager;
            }
        }

        private WrapMessageBagParserManager()
        {
            this.RegisterWrapMessageBagParser();
        }

        /// <summary>
        /// 注册所有实现了IWrapMessageBagParser且有公共无参构造函数的类型
        /// </summary>
        private void RegisterWrapMessageBagParser()
        {
            Type[] constructorParamTypes = new Type[0];
            Type parserType = typeof(IWrapMessageBagParser);
            m_wrapMessageBagParserDic = new Dictionary<int, IWrapMessageBagParser>();
            try
            {
                foreach (var type in this.GetType().Assembly.GetTypes())
                {
                    if (parserType != type && !type.IsAbstract && parserType.IsAssignableFrom(type))
                    {
                        var constructor = type.GetConstructor(constructorParamTypes);
                        if (constructor != null)
                        {
                            IWrapMessageBagParser parser = constructor.Invoke(null) as IWrapMessageBagParser;
                            if (parser != null)
                            {
                                foreach (var msgID in parser.ParsingMsgIDs)
                                {
                                    if (!m_wrapMessageBagParserDic.ContainsKey(msgID))
                                    {
                                        m_wrapMessageBagParserDic.Add(msgID, parser);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(string.Format("注册包装协议消息解析器失败, 原因: {0}", ex.Message), true);
            }
        }

        /// <summary>
        /// 取得消息ID对应的解析器, 没有注册时返回false
        /// </summary>
        public bool TryGetMsgParser(int messageID, out IWrapMessageBagParser parser)
        {
            parser = null;
            bool isSuccess = false;
            if (this.m_wrapMessageBagParserDic != null)
            {
                isSuccess = this.m_wrapMessageBagParserDic.TryGetValue(messageID, out parser);
            }
            return isSuccess;
        }
    }
}
