namespace WelneTro.ProcessWatcher.Communication
{
	public class PWMessageID
	{
		/// <summary>
		/// 所有请求消息的MessageID的掩码
		/// </summary>
		public const int REQUEST_HEAD = 0;

		/// <summary>
		/// 所有响应消息的MessageID的掩码
		/// </summary>
		public const int RESPONSE_HEAD = 0x00010000;

		/// <summary>
		/// 服务端发起的启动指定进程的心跳消息
		/// </summary>
		public const int PWM_0x00000001 = 1;

		/// <summary>
		/// 客户端回复服务端的启动指定进程的心跳消息
		/// </summary>
		public const int PWM_0x00010001 = PWMessageID.RESPONSE_HEAD + PWM_0x00000001;

		/// <summary>
		/// 服务端向客户端请求：客户端安全退出的消息
		/// </summary>
		public const int PWM_0x00000002 = 2;

		/// <summary>
		/// 服务端向客户端请求：关闭心跳的消息
		/// </summary>
		public const int PWM_0x00000003 = 3;

		/// <summary>
		/// 客户端响应服务端请求：服务端向客户端请求：关闭心跳的消息
		/// </summary>
		public const int PWM_0x00010003 = RESPONSE_HEAD + PWM_0x00000003;
	}
}
