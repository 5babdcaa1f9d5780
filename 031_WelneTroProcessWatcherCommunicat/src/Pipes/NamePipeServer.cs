using System;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;

namespace WelneTro.Communication.Pipes
{
	/// <summary>
	/// 命名管道服务器: 每接受一个连接就用它的管道流构造一个命名管道客户端
	/// </summary>
	public class NamePipeServer<TMessageBagHead, TMessageBag, TNamePipeClient>
		where TMessageBagHead : MessageBagHead
		where TMessageBag : MessageBag<TMessageBagHead>
		where TNamePipeClient : NamePipeClient<TMessageBagHead, TMessageBag>
	{
		#region 变量

		//等待客户端连接的管道流
		private NamedPipeServerStream m_waitingPipeStream;

		//是否开始监听
		private bool m_isOpen;

		//客户端构造函数信息
		private ConstructorInfo m_clientConstructorInfo;

		private object m_pipeLock = new object();

		//命名管道名称
		private string m_pipeName;

		//同一管道名称最多的服务端实例(即最多同时连接的客户端)数量
		private int m_backBlog;

		#endregion

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="pipeName">命名管道名称</param>
		/// <param name="backBlog">最多同时连接的客户端数量</param>
		public NamePipeServer(string pipeName, int backBlog = 10)
		{
			m_pipeName = pipeName;
			m_backBlog = backBlog;
			m_isOpen = false;

			try
			{
				// 客户端类型须有一个以NamedPipeServerStream为参数的非公有构造函数
				m_clientConstructorInfo = typeof(TNamePipeClient).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
					new Type[] { typeof(NamedPipeServerStream) }, null);
			}
			catch (Exception e)
			{
				TestHelper.OutputMsg(string.Format("初始化接受命名管道客户端连接时使用的构造函数信息失败, 原因: {0}", e.Message), true);
			}
		}

		/// <summary>
		/// 开始监听: 创建第一个等待连接的管道实例
		/// </summary>
		/// <param name="errMsg">错误信息</param>
		public bool Start(out string errMsg)
		{
			errMsg = "";
			bool bRet = false;

			lock (m_pipeLock)
			{
				try
				{
					if (!m_isOpen)
					{
						m_waitingPipeStream = NewPipeStream();
						m_isOpen = true;
						bRet = true;
					}
				}
				catch (Exception e)
				{
					m_waitingPipeStream = null;
					errMsg = e.Message;
					TestHelper.OutputMsg(string.Format("开始监听命名管道(管道名称: {1})失败, 原因: {0}", e.Message, m_pipeName), true);
				}
			}

			return bRet;
		}

		/// <summary>
		/// 停止监听, 仅关闭等待连接的管道实例, 不关闭己接受的客户端
		/// </summary>
		/// <param name="errMsg">错误信息</param>
		public bool Stop(out string errMsg)
		{
			errMsg = "";
			bool bRet = true;

			lock (m_pipeLock)
			{
				m_isOpen = false;
				try
				{
					if (m_waitingPipeStream != null)
					{
						bRet = false;
						m_waitingPipeStream.Dispose();
						bRet = true;
					}
				}
				catch (Exception e)
				{
					errMsg = e.Message;
					TestHelper.OutputMsg(string.Format("停止监听命名管道(管道名称: {1})失败, 原因: {0}", e.Message, m_pipeName), true);
				}
				finally
				{
					m_waitingPipeStream = null;
				}
			}

			return bRet;
		}

		/// <summary>
		/// 异步开始接受客户端连接, 没有开始监听时返回null且不回调
		/// </summary>
		/// <param name="callback">接受到连接时的回调</param>
		/// <param name="state">回调时IAsyncResult.AsyncState的值</param>
		public IAsyncResult BeginAcceptNamePipeClient(AsyncCallback callback, object state)
		{
			AcceptAsyncResult acceptAsyncResult = null;

			lock (m_pipeLock)
			{
				if (m_isOpen)
				{
					try
					{
						if (m_waitingPipeStream == null)
						{
							m_waitingPipeStream = NewPipeStream();
						}

						var pipeStream = m_waitingPipeStream;
						acceptAsyncResult = new AcceptAsyncResult(pipeStream, state);
						var result = acceptAsyncResult;
						result.InnerAsyncResult = pipeStream.BeginWaitForConnection(ar =>
						{
							result.InnerAsyncResult = ar;
							if (callback != null)
							{
								callback(result);
							}
						}, state);
					}
					catch (Exception e)
					{
						acceptAsyncResult = null;
						TestHelper.OutputMsg(string.Format("开始接受命名管道(管道名称: {1})客户端连接失败, 原因: {0}", e.Message, m_pipeName), true);
					}
				}
			}

			return acceptAsyncResult;
		}

		/// <summary>
		/// 结束接受客户端连接, 返回用己连接的管道构造的客户端, 失败(如己停止监听)时返回null
		/// </summary>
		/// <param name="asyncResult">BeginAcceptNamePipeClient返回或回调的值</param>
		public virtual TNamePipeClient EndAcceptNamePipeClient(IAsyncResult asyncResult)
		{
			TNamePipeClient namePipeClient = null;
			var acceptAsyncResult = asyncResult as AcceptAsyncResult;

			if (acceptAsyncResult != null)
			{
				var pipeStream = acceptAsyncResult.PipeStream;
				try
				{
					pipeStream.EndWaitForConnection(acceptAsyncResult.InnerAsyncResult);

					lock (m_pipeLock)
					{
						// 这个实例己被连接, 下次接受时再创建新的实例
						if (m_waitingPipeStream == pipeStream)
						{
							m_waitingPipeStream = null;
						}
					}

					if (m_clientConstructorInfo != null)
					{
						namePipeClient = m_clientConstructorInfo.Invoke(new object[] { pipeStream }) as TNamePipeClient;
						namePipeClient.PipeName = m_pipeName;
					}
					else
					{
						TestHelper.OutputMsg(string.Format("命名管道客户端类型({0})没有以NamedPipeServerStream为参数的非公有构造函数", typeof(TNamePipeClient)), true);
						pipeStream.Dispose();
					}
				}
				catch (Exception e)
				{
					// 停止监听时等待连接的管道实例被关闭, 这时不必提示
					if (m_isOpen)
					{
						TestHelper.OutputMsg(string.Format("接受命名管道(管道名称: {1})客户端连接失败, 原因: {0}", e.Message, m_pipeName), true);
					}
					lock (m_pipeLock)
					{
						if (m_waitingPipeStream == pipeStream)
						{
							m_waitingPipeStream = null;
						}
					}
					pipeStream.Dispose();
				}
			}

			return namePipeClient;
		}

		private NamedPipeServerStream NewPipeStream()
		{
			return new NamedPipeServerStream(m_pipeName, PipeDirection.InOut, m_backBlog, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
		}

		/// <summary>
		/// 接受连接的异步结果, 带上等待连接的管道实例
		/// </summary>
		private class AcceptAsyncResult : IAsyncResult
		{
			public AcceptAsyncResult(NamedPipeServerStream pipeStream, object asyncState)
			{
				PipeStream = pipeStream;
				AsyncState = asyncState;
			}

			public NamedPipeServerStream PipeStream { get; private set; }

			public IAsyncResult InnerAsyncResult { get; set; }

			public object AsyncState { get; private set; }

			public WaitHandle AsyncWaitHandle
			{
				get { return InnerAsyncResult.AsyncWaitHandle; }
			}

			public bool CompletedSynchronously
			{
				get { return InnerAsyncResult.CompletedSynchronously; }
			}

			public bool IsCompleted
			{
				get { return InnerAsyncResult.IsCompleted; }
			}
		}
	}
}
