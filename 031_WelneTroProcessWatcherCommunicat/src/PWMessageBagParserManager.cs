/*
 * Lazily created singleton that maps message IDs to body parsers. On first use it reflects over
 * its own assembly, creates every type implementing IPWMessageBagParser through its parameterless
 * constructor, and registers that instance under each ID it reports. The first parser seen for an
 * ID keeps it; later duplicates and parsers reporting null IDs are only logged. Any exception
 * during the scan is logged and ends registration, leaving the dictionary with whatever was added
 * so far.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WelneTro.ProcessWatcher.Communication
{
	public class PWMessageBagParserManager
	{
		#region 字段
		private static PWMessageBagParserManager s_pwMessageBagParserManager;

		private Dictionary<int, IPWMessageBagParser> m_pwMessageBagParserDic;
		#endregion

		public static PWMessageBagParserManager SingleInstance
		{
			get
			{
				if (s_pwMessageBagParserManager == null)
				{
					s_pwMessageBagParserManager = new PWMessageBagParserManager();
				}
				return s_pwMessageBagParserManager;
			}
		}

		private PWMessageBagParserManager()
		{
			this.RegisterPWMessageBagParser();
		}

		private void RegisterPWMessageBagParser()
		{
			m_pwMessageBagParserDic = new Dictionary<int, IPWMessageBagParser>();

			try
			{
				var thisAssembly = this.GetType().Assembly;
				var types = thisAssembly.GetTypes();
				IPWMessageBagParser messageBodyParser;

				foreach (var type in types)
				{
					// Matches the interface by its simple name; each matching type needs a public
					// parameterless constructor or CreateInstance throws into the catch below.
					if (type.GetInterface("IPWMessageBagParser") != null)
					{
						messageBodyParser = Activator.CreateInstance(type) as IPWMessageBagParser;

						if (messageBodyParser.PWMessageIDs != null)
						{
							foreach(var messageID in messageBodyParser.PWMessageIDs)
							{
								if (!m_pwMessageBagParserDic.ContainsKey(messageID))
								{
									m_pwMessageBagParserDic.Add(messageID, messageBodyParser);
								}
								else
								{
									TestHelper.OutputMsg(string.Format("此消息解析器(0x{0:X})己注册过!", messageID));
								}
							}
						}
						else
						{
							TestHelper.OutputMsg(string.Format("消息解析器({0})没有实现PWMessageIDs属性!", messageBodyParser));
						}
					}
				}
			}
			catch (Exception ex)
			{
				TestHelper.OutputMsg(string.Format("注册消息解析器失败, 原因: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Returns false with a null parser when the ID is unknown or the dictionary was never
		/// created.
		/// </summary>
		public bool TryGetMsgParser(int pwMessageID, out IPWMessageBagParser iPWMessageBagParser)
		{
			iPWMessageBagParser = null;
			bool result = false;

			if (m_pwMessageBagParserDic != null)
			{
				result = m_pwMessageBagParserDic.TryGetValue(pwMessageID, out iPWMessageBagParser);
			}

			return result;
		}
	}
}
