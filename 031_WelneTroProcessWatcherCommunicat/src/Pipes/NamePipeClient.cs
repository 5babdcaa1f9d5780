using System;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace WelneTro.Communication.Pipes
{
	/// <summary>
	/// 命名管道通讯客户端: 客户端用管道名称连接服务端, 服务端用接受到的管道流构造
	/// </summary>
	public abstract class NamePipeClient<TMessageBagHead, TMessageBag> : Communicator<TMessageBagHead, TMessageBag>
		where TMessageBagHead : MessageBagHead
		where TMessageBag : MessageBag<TMessageBagHead>
	{
		#region 变量

		//连接服务端的超时时间, 单位: 毫秒
		private const int CONNECT_TIMEOUT = 1000;

		//接收缓冲区大小
		private const int RECEIVE_BUFFER_SIZE = 4096;

		//管道流
		private PipeStream m_pipeStream;

		//连接是否打开
		private bool m_isOpen;

		//是否正在连接
		private bool m_isConnecting;

		//管道流的同步对象
		private object m_pipeLock = new object();

		//发送数据的同步对象
		private object m_sendLock = new object();

		//服务端所在的主机名称("."为本机)
		private string m_serverName;

		#endregion

		/// <summary>
		/// 命名管道名称
		/// </summary>
		public string PipeName { get; internal set; }

		/// <summary>
		/// 连接是否打开
		/// </summary>
		public override bool IsOpen
		{
			get { return m_isOpen; }
		}

		#region 构造函数

		/// <summary>
		/// 连接本机的命名管道
		/// </summary>
		/// <param name="pipeName">命名管道名称</param>
		public NamePipeClient(string pipeName)
			: this(".", pipeName)
		{
		}

		/// <summary>
		/// 连接指定主机的命名管道
		/// </summary>
		/// <param name="serverName">服务端所在的主机名称</param>
		/// <param name="pipeName">命名管道名称</param>
		public NamePipeClient(string serverName, string pipeName)
		{
			m_serverName = string.IsNullOrEmpty(serverName) ? "." : serverName;
			PipeName = pipeName;
			m_isOpen = false;
		}

		/// <summary>
		/// 服务端接受连接后使用的构造函数(由命名管道服务器通过反射调用)
		/// </summary>
		/// <param name="pipeStream">己连接上客户端的服务端管道流</param>
		protected NamePipeClient(NamedPipeServerStream pipeStream)
		{
			m_serverName = ".";
			InitPipeStream(pipeStream);
		}

		#endregion 构造函数

		#region 连接

		/// <summary>
		/// 开始连接(异步), 连接成功引发Opened事件, 连接失败引发Closed事件
		/// </summary>
		public void Connect()
		{
			lock (m_pipeLock)
			{
				// 己连接或正在连接时不再连接
				if (m_pipeStream != null || m_isConnecting)
				{
					return;
				}
				m_isConnecting = true;
			}

			Task.Factory.StartNew(() =>
			{
				NamedPipeClientStream pipeClientStream = null;
				try
				{
					pipeClientStream = new NamedPipeClientStream(m_serverName, PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
					pipeClientStream.Connect(CONNECT_TIMEOUT);

					lock (m_pipeLock)
					{
						m_isConnecting = false;
					}
					InitPipeStream(pipeClientStream);
				}
				catch (Exception e)
				{
					if (pipeClientStream != null)
					{
						pipeClientStream.Dispose();
					}
					lock (m_pipeLock)
					{
						m_isConnecting = false;
					}

					TestHelper.OutputMsg(string.Format("连接命名管道服务器(主机: {1}; 管道名称: {2})失败, 原因: {0}", e.Message, m_serverName, PipeName), true);

					// 连接失败时没有可关闭的管道, 直接引发关闭事件
					RaiseClosed();
				}
			});
		}

		/// <summary>
		/// 连接被关闭时进行重连
		/// </summary>
		protected override void Reconnect()
		{
			lock (m_pipeLock)
			{
				if (m_pipeStream != null)
				{
					try
					{
						m_pipeStream.Dispose();
					}
					catch (Exception e)
					{
						TestHelper.OutputMsg(string.Format("在重连里断开命名管道(管道名称: {1})失败, 原因: {0}", e.Message, PipeName), true);
					}
					m_pipeStream = null;
					m_isOpen = false;
				}
			}

			Connect();
		}

		/// <summary>
		/// 初始化管道流: 打开连接并开始接收数据
		/// </summary>
		/// <param name="pipeStream">己连接的管道流</param>
		private void InitPipeStream(PipeStream pipeStream)
		{
			lock (m_pipeLock)
			{
				m_pipeStream = pipeStream;
				m_isOpen = pipeStream != null;
			}

			if (pipeStream != null)
			{
				try
				{
					OnOpened(new EventArgs()); // 打开事件必须在所有有关变量都初始化之后
				}
				catch (Exception e)
				{
					TestHelper.OutputMsg(string.Format("处理命名管道(管道名称: {1})打开事件失败, 原因: {0}", e.Message, PipeName), true);
				}

				BeginReceive(pipeStream, new byte[RECEIVE_BUFFER_SIZE]);
			}
		}

		#endregion 连接

		#region 接收数据

		private void BeginReceive(PipeStream pipeStream, byte[] buffer)
		{
			try
			{
				pipeStream.BeginRead(buffer, 0, buffer.Length, ReceiveCallback, new object[] { pipeStream, buffer });
			}
			catch (Exception e)
			{
				TestHelper.OutputMsg(string.Format("命名管道(管道名称: {1})开始接收数据失败, 原因: {0}", e.Message, PipeName), true);
				ClosePipeStream(pipeStream);
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			var state = ar.AsyncState as object[];
			var pipeStream = state[0] as PipeStream;
			var buffer = state[1] as byte[];
			int length = 0;

			try
			{
				length = pipeStream.EndRead(ar);
			}
			catch (Exception e)
			{
				// 本端关闭管道时未完成的接收也会失败, 这时不必提示
				if (pipeStream == m_pipeStream)
				{
					TestHelper.OutputMsg(string.Format("命名管道(管道名称: {1})接收数据失败, 原因: {0}", e.Message, PipeName), true);
				}
			}

			if (length > 0)
			{
				byte[] data = new byte[length];
				Buffer.BlockCopy(buffer, 0, data, 0, length);

				try
				{
					ReceiveDataFromRemote(data);
				}
				catch (Exception e)
				{
					TestHelper.OutputMsg(string.Format("命名管道(管道名称: {1})处理接收的数据失败, 原因: {0}", e.Message, PipeName), true);
				}

				BeginReceive(pipeStream, buffer);
			}
			else
			{
				// 读到0字节表示对端己关闭管道
				ClosePipeStream(pipeStream);
			}
		}

		#endregion 接收数据

		#region 发送数据

		/// <summary>
		/// 往对端发送数据
		/// </summary>
		/// <param name="data">数据</param>
		/// <param name="userData">用户数据</param>
		protected override void SendDataToRemote(byte[] data, object userData = null)
		{
			PipeStream pipeStream = m_pipeStream;

			if (pipeStream != null && m_isOpen && data != null)
			{
				try
				{
					// 一个消息包的字节必须连续写入, 不能与其它线程的消息包交错
					lock (m_sendLock)
					{
						pipeStream.Write(data, 0, data.Length);
						pipeStream.Flush();
					}
				}
				catch (Exception e)
				{
					TestHelper.OutputMsg(string.Format("往命名管道(管道名称: {1})发送数据失败, 原因: {0}", e.Message, PipeName), true);
					ClosePipeStream(pipeStream);
				}
			}
			else
			{
				TestHelper.OutputMsg(string.Format("命名管道(管道名称: {0})没有连接, 数据没有发送", PipeName), true);
			}
		}

		#endregion 发送数据

		#region 关闭

		/// <summary>
		/// 关闭连接
		/// </summary>
		protected override void CloseCore()
		{
			ClosePipeStream(m_pipeStream);
		}

		/// <summary>
		/// 关闭指定的管道流, 仅当它还是当前的管道流时才引发关闭事件(只引发一次)
		/// </summary>
		private void ClosePipeStream(PipeStream pipeStream)
		{
			bool isClosed = false;

			lock (m_pipeLock)
			{
				if (pipeStream != null && pipeStream == m_pipeStream)
				{
					m_pipeStream = null;
					m_isOpen = false;
					isClosed = true;
				}
			}

			if (pipeStream != null)
			{
				try
				{
					pipeStream.Dispose();
				}
				catch (Exception e)
				{
					TestHelper.OutputMsg(string.Format("关闭命名管道(管道名称: {1})失败, 原因: {0}", e.Message, PipeName), true);
				}
			}

			if (isClosed)
			{
				RaiseClosed();
			}
		}

		private void RaiseClosed()
		{
			try
			{
				OnClosed(new EventArgs());
			}
			catch (Exception e)
			{
				TestHelper.OutputMsg(string.Format("处理命名管道(管道名称: {1})关闭事件失败, 原因: {0}", e.Message, PipeName), true);
			}
		}

		#endregion 关闭
	}
}
