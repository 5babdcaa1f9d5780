/*
 * Named-pipe client for the process-watcher protocol. It configures the base packager with a
 * 20-byte head and no check code, and parses the head through PWMessageHead.ParseHead. The body
 * length comes from that parsed head. Each framed message becomes a PWMessageBag whose body is
 * decoded by the parser registered for its MsgID. The public constructors switch on
 * auto-reconnect, and a packaging failure closes the connection. SendMessageBag adapts the base
 * callback so callers receive a PWClient and, on timeout, a synthesized reply bag.
 */
using WelneTro.Communication.Pipes;
using System.IO.Pipes;

namespace WelneTro.ProcessWatcher.Communication
{
	public class PWClient : NamePipeClient<PWMessageHead, PWMessageBag>
	{
		public PWClient(string pipeName = "PWServer")
			: base(pipeName)
		{
			this.Init();
		}

		public PWClient(string uri, string pipeName = "PWServer")
			: base(uri, pipeName)
		{
			this.Init();
		}

		/// <summary>
		/// Unlike the public constructors this one does not call Init, so AutoReconnectEnabled
		/// keeps whatever value the base sets.
		/// </summary>
		protected PWClient(NamedPipeServerStream pipeStream)
			: base(pipeStream)
		{ }

		private void Init()
		{
			base.AutoReconnectEnabled = true;
		}

		protected override void InitMessagePacker()
		{
			base.InitMessagePacker(PWMessageHead.MSG_HEAD_LENGTH, PWMessageHead.CHECK_CODE_LENGTH, MessagePackaging.CheckCodePosition.AfterBody);

			base.MessagePackager.ProtocolPackaging = "守护进程协议";
			base.MessagePackager.PackageFailed += MessagePackager_PackageFailed;

			base.MessagePackager.HeadChecker = (messageHeadInBytes) =>
			{
				return PWMessageHead.ParseHead(messageHeadInBytes);
			};

			// A null head (ParseHead rejected the bytes) is treated as a zero-length body.
			base.MessagePackager.BodyLengthParser = (msgHead) =>
			{
				int bodyLength = 0;

				if (msgHead != null)
				{
					bodyLength = msgHead.BodyLength;
				}

				return bodyLength;
			};

			// Every message passes, since CHECK_CODE_LENGTH is 0 and there are no check-code bytes
			// to compare.
			base.MessagePackager.MessageChecker = (messageBytes, checkCodeBytes) =>
			{
				return true;
			};
		}

		void MessagePackager_PackageFailed(object sender, MessagePackaging.MessagePackageEventArgs e)
		{
			base.Close();
			TestHelper.OutputMsg(string.Format("因打包失败主动断开客户端(命名管道名称: {1})的连接, 原因: {0}", e.PackageLog, this.PipeName));
		}

		public override int ReconnectInterval
		{
			get { return 100; }
		}

		protected override PWMessageBag ParseMessageBag(PWMessageHead messageHead, byte[] bodyByteArray, byte[] checkCodeArray)
		{
			PWMessageBag pwMessageBag = null;

			// A null head yields a null bag; otherwise ParseBody throws ArgumentException if no
			// parser is registered for the head's MsgID.
			if (messageHead != null)
			{
				pwMessageBag = new PWMessageBag(messageHead);
				pwMessageBag.ParseBody(bodyByteArray);
			}

			return pwMessageBag;
		}

		public int SendMessageBag(PWMessageBag messageBag, PWMessageBagResponseCallback responseCallback = null, int timeOutInterval = 6000)
		{
			int result;

			if (responseCallback == null)
			{
				result = base.SendMessageBag(messageBag, null, timeOutInterval);
			}
			else
			{
				// Without a caller callback the base gets null; with one, this wrapper converts
				// the base arguments to the typed PWMessageBagResponseCallback.
				result = base.SendMessageBag(messageBag, (comm, msgRnd, msgRst, isTimeout, userData) =>
				{
					PWMessageBag msg;

					if (isTimeout)
					{
						// The new bag shares the head object of msgRst, so msgRst's head also
						// reads Timeout after this; its MessageData is a fresh empty list.
						msg = new PWMessageBag(msgRst.MessageBagHead);
						msg.IsResponseMsg = true;
						msg.MessageBagHead.ResultCode = PWResultCode.Timeout;
					}
					else
					{
						msg = msgRnd;
					}

					responseCallback.Invoke(comm as PWClient, msg, msgRst);
				}, timeOutInterval);
			}
			
			return result;
		}
	}
}
