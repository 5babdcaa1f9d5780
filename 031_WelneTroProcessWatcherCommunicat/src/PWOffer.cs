namespace WelneTro.ProcessWatcher.Communication
{
	/// <summary>
	/// 业务向进程监视器发出的请求消息(消息ID)
	/// </summary>
	public enum PWOffer
	{
		/// <summary>
		/// 业务登录到进程监视器: [进程ID, 程序文件全路径, 业务名称], 回应PWM_0x00010001: [进程监视器的进程ID]
		/// </summary>
		Login4Client = PWMessageID.PWM_0x00000001,

		/// <summary>
		/// 业务向进程监视器发的心跳(喂狗)消息, 没有消息体, 不回应
		/// </summary>
		Heartbeat = PWMessageID.PWM_0x00000002,

		/// <summary>
		/// 业务通知进程监视器己正常退出(不再重启), 没有消息体, 回应PWM_0x00010003
		/// </summary>
		NotifyBussinessNormallyExited = PWMessageID.PWM_0x00000003,
	}
}
