/*
 * Maps message IDs to body parsers, using a table built once by reflection over this assembly when
 * SingleInstance is first read. Each type that implements IDTUMessageBagParser and has a public
 * parameterless constructor is created once and registered under every ID in its ParsingMsgIDs.
 * DTUMessageBag finds parsers through TryGetMsgParser, so adding a parser class to this assembly
 * is enough to route its IDs.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using WelneTro;
using WelneTro.Communication;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// 消息封包体解析的控制器
    /// </summary>
    public class DTUMessageBagParserManager
    {
        /// <summary>
        /// 消息解析器字典
        /// </summary>
        private Dictionary<int, IDTUMessageBagParser> m_lbMessageBagParserDic;

        /// <summary>
        /// DTU消息解析器管理者
        /// </summary>
        private static DTUMessageBagParserManager s_lbBaseMessageBagParser;

        /// <summary>
        /// 获取单一实例
        /// </summary>
        public static DTUMessageBagParserManager SingleInstance
        {
            get
            {
                // The instance is created on first access; later accesses reuse it and its
                // dictionary, so the reflection scan is not repeated.
                return s_lbBaseMessageBagParser ?? 
                    (s_lbBaseMessageBagParser = new DTUMessageBagParserManager());
            }
        }

        /// <summary>
        /// DTU消息解析器管理者
        /// </summary>
        private DTUMessageBagParserManager()
        {
            RegisterDBMessageBagParser();
        }

        /// <summary>
        /// 注册消息解析器
        /// </summary>
        private void RegisterDBMessageBagParser()
        {
            // An empty Type array makes GetConstructor look for a parameterless constructor; types
            // without a public one are skipped.
            var types = new Type[0];
            var lbLocalAssembly = GetType().Assembly;
            var msgParserTypes = lbLocalAssembly.GetTypes();
            var iMessageBagParserType = typeof(IDTUMessageBagParser);
            m_lbMessageBagParserDic = new Dictionary<int, IDTUMessageBagParser>();

            try
            {
                foreach (var type in msgParserTypes)
                {
                    // The interface itself is excluded because IsAssignableFrom is true when a
                    // type is compared with itself.
                    if (iMessageBagParserType != type)
                    {
                        if (iMessageBagParserType.IsAssignableFrom(type))
                        {
                            ConstructorInfo constructorInfo = type.GetConstructor(types);
                            if (constructorInfo != null)
                            {
                                var iMsgParser = constructorInfo.Invoke(null) as IDTUMessageBagParser;
                                if (iMsgParser != null)
                                {
                                    foreach (var msgID in iMsgParser.ParsingMsgIDs)
                                    {
                                        // When two parsers claim the same ID, the one found first
                                        // in GetTypes order keeps it, and the later one is ignored
                                        // without any message.
                                        if (!m_lbMessageBagParserDic.ContainsKey(msgID))
                                        {
                                            m_lbMessageBagParserDic.Add(msgID, iMsgParser);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the whole scan. Parsers registered before it stay in the
                // dictionary, and the remaining types are never examined.
                TestHelper.OutputMsg(string.Format("注册消息解析器失败, 原因: {0}", ex.Message), true);
            }
        }

        /// <summary>
        /// 尝试获取消息解析处理者
        /// </summary>
        /// <param name="pwMessageID">消息ID</param>
        /// <returns>获取的结果</returns>
        public bool TryGetMsgParser(int pwMessageID, out IDTUMessageBagParser iDBMessageBagParser)
        {
            // An unknown ID returns false with a null parser; DTUMessageBag turns that into
            // ResultCode UnvalidMsg.
            iDBMessageBagParser = null;
            var ret = false;
            if (m_lbMessageBagParserDic != null)
            {
                ret = m_lbMessageBagParserDic.TryGetValue(pwMessageID, out iDBMessageBagParser);
            }

            return ret;
        }
    }
}
