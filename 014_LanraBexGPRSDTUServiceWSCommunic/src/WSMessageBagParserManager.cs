/*
 * Single registry, built on first access, that maps message IDs to parser instances. The
 * constructor scans this assembly by reflection for types implementing IWSMessageBagParser that
 * have a public parameterless constructor. It creates one instance of each and maps every ID in
 * its ParsingMsgIDs to that instance. WSMessageBag asks TryGetMsgParser for the parser of a head's
 * message ID.
 */
using System;
using System.Collections.Generic;
using WelneTro;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class WSMessageBagParserManager
    {
        private Dictionary<int, IWSMessageBagParser> m_lbMessageBagParserDic;
        /// <summary>
        /// Created on the first read of SingleInstance and returned on every later read.
        /// </summary>
        private static WSMessageBagParserManager s_lbBaseMessageBagParser;

        public static WSMessageBagParserManager SingleInstance
        {
            get
            {
                if (s_lbBaseMessageBagParser == null)
                {
                    s_lbBaseMessageBagParser = new WSMessageBagParserManager();
                }
                return s_lbBaseMessageBagParser;
            }
        }

        private WSMessageBagParserManager()
        {
            this.RegisterDBMessageBagParser();
        }

        private void RegisterDBMessageBagParser()
        {
            Type[] constructorParamTypes = new Type[0];
            var assmebly = this.GetType().Assembly;
            var types = assmebly.GetTypes();
            Type iDBMsgParserType = typeof(IWSMessageBagParser);
            // Created before the try block, so parsers registered before an exception remain
            // usable afterwards.
            m_lbMessageBagParserDic = new Dictionary<int, IWSMessageBagParser>();
            try
            {
                foreach (var sonType in types)
                {
                    // The first test excludes the interface itself, which IsAssignableFrom would
                    // otherwise match.
                    if (iDBMsgParserType != sonType && iDBMsgParserType.IsAssignableFrom(sonType))
                    {
                        //此条件说明找到了IDBMsgParserType接口的一个子类
                        var constructor = sonType.GetConstructor(constructorParamTypes);
                        if (constructor != null)
                        {
                            IWSMessageBagParser iDBMessageBagParser = constructor.Invoke(null) as IWSMessageBagParser;
                            if (iDBMessageBagParser != null)
                            {
                                foreach (var msgID in iDBMessageBagParser.ParsingMsgIDs)
                                {
                                    // When two parsers claim the same ID, the one met first in
                                    // GetTypes order keeps it, and later ones are ignored for that
                                    // ID.
                                    if (!m_lbMessageBagParserDic.ContainsKey(msgID))
                                    {
                                        m_lbMessageBagParserDic.Add(msgID, iDBMessageBagParser);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during scanning or construction ends registration at that point
                // and is only logged.
                TestHelper.OutputMsg(string.Format("注册消息解析器失败, 原因: {0}", ex.Message), true);
            }
        }

        /// <summary>
        /// Returns false with a null parser for an unregistered ID.
        /// </summary>
        public bool TryGetMsgParser(int pwMessageID, out IWSMessageBagParser iDBMessageBagParser)
        {
            iDBMessageBagParser = null;
            bool isSuccess = false;
            if (this.m_lbMessageBagParserDic != null)
            {
                isSuccess = this.m_lbMessageBagParserDic.TryGetValue(pwMessageID, out iDBMessageBagParser);
            }
            return isSuccess;
        }
    }
}
