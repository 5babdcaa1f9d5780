namespace LanraBex.MessageID
{
    /// <summary>
    /// Holds the integer message IDs used to tell requests and notifications apart. Every value is
    /// a const, so C# copies it into each assembly that reads it when that assembly is compiled;
    /// after changing a number, every consumer must be rebuilt, or the two sides will disagree
    /// about what an ID means. All the IDs shown are distinct, and a new one must not reuse an
    /// existing number. The upper 16 bits group related messages: 0x0000 covers driver and serial
    /// port work, 0x0001 serial port to C2000 binding and forwarding, 0x0002 C2000 connection and
    /// listening ports, 0x0003 C2000 name, model and monitoring ports, 0x0004 login and server
    /// notifications, 0x0005 configuration files, and 0x0006 client settings. Within a group, a
    /// lower word of 0xF001 and up marks the serial data, network data and status notification
    /// entries. For example, NotifyDataForwardStatus is 0x0001F001, which is 0xF001 in the 0x0001
    /// forwarding group.
    /// </summary>
    public class LanraBexMsgID
    {
        /// <summary>
        /// 安装驱动，挂载设备
        /// </summary>
        public const int InstallDriver = 0x00000001;

        /// <summary>
        /// 退出驱动，移除设备
        /// </summary>
        public const int UnloadingDriver = 0x00000002;

        /// <summary>
        /// 初始化驱动设备到守护进程
        /// </summary>
        public const int InitDriver = 0x00000003;


        /// <summary>
        /// 获得串口信息
        /// </summary>
        public const int GetSerialPortInfo = 0x00000004;


        /// <summary>
        /// 创建一个串口
        /// </summary>
        public const int CreateSerialPort = 0x00000005;


        /// <summary>
        /// 删除串口
        /// </summary>
        public const int DeleteSerialPort = 0x00000006;
        

        /// <summary>
        /// 读串口参数
        /// </summary>
        public const int ReadSerialPortParamenters = 0x00000007;


        /// <summary>
        /// 设置串口某个IO数据的延迟补偿
        /// </summary>
        public const int SetDelayCompensation = 0x00000008;


        /// <summary>
        ///  读某个串口的所有延迟补偿
        /// </summary>
        public const int ReadAllDelayCompensation = 0x00000009;

        /// <summary>
        /// 设置NetRelay超时时间
        /// </summary>
        public const int SetNetRelayTimeout = 0x0000000B;

        /// <summary>
        /// 获得NetRelay超时时间
        /// </summary>
        public const int GetNetRelayTimeout = 0x0000000C;

        /// <summary>
        /// 写入串口数据
        /// </summary>
        public const int WriteSerialPortData = 0x0000F001;

        /// <summary>
        /// 写入串口不带数据
        /// </summary>
        public const int WriteSerialPortNoData = 0x0000F002;


        /// <summary>
        /// 写串口数据到缓冲区
        /// </summary>
        public const int WriteSerialPortDataToBuffer = 0x0000F003;


        /// <summary>
        /// 写串口不带数据到缓冲区
        /// </summary>
        public const int WriteSerialPortNoDataToBuffer = 0x0000F004;
        

        /// <summary>
        /// 串口参数改变
        /// </summary>
        public const int SerialPortParamentersChanged = 0x0000F005;


        /// <summary>
        /// 网络Socket连接
        /// </summary>
        public const int ReceivedNetConnected = 0x0002F001;

        /// <summary>
        /// 网络Socket断开
        /// </summary>
        public const int NetDisconnect = 0x0002F002;
        
        /// <summary>
        /// 收到带参数的网络数据
        /// </summary>
        public const int ReceivedNetData = 0x0002F003;

        /// <summary>
        /// 收到不带参数的网络数据
        /// </summary>
        public const int ReceivedNetNoData = 0x0002F004;

        /// <summary>
        /// 发送带参数的网络数据
        /// </summary>
        public const int SendNetData = 0x0002F005;


        /// <summary>
        /// 发送不带参数的网络数据
        /// </summary>
        public const int SendNetNoData = 0x0002F006;

        /// <summary>
        /// 绑定串口和C2000监听串口
        /// </summary>
        public const int BindingSerialPortAndC2000Port = 0x00010001;

        /// <summary>
        /// 删除串口和C2000监听端口绑定规则
        /// </summary>
        public const int DeleteSerialPortAndC2000PortBinding = 0x00010002;


        /// <summary>
        /// 重新绑定串口关系
        /// </summary>
        public const int ReBindingSerialPortAndC2000Port = 0x00010003;

        /// <summary>
        /// 获取串口的绑定关系信息
        /// </summary>
        public const int GetSerialPortAndC2000PortBinding = 0x00010004;

        /// <summary>
        /// 开始转发或停止转发，同时制定那些C2000不能接收数据
        /// </summary>
        public const int StartOrStopSerialPortDataForward = 0x00010005;

        /// <summary>
        /// 获得连接的状态
        /// </summary>
        public const int GetDataForwardStatus = 0x00010006;

        /// <summary>
        /// 通知转发状态
        /// </summary>
        public const int NotifyDataForwardStatus = 0x0001F001;

        /// <summary>
        /// 获取C2000
        /// </summary>
        public const int GetConnectedC2000 = 0x00020001;


        /// <summary>
        /// 设置C2000作为服务端
        /// </summary>
        public const int SetC2000AsServer = 0x00020002;

        /// <summary>
        /// 设置C2000监听端口
        /// </summary>
        public const int SetC2000ListenningPort = 0x00020003;


        /// <summary>
        /// 获取C2000监听端口
        /// </summary>
        public const int GetC2000ListenningPort = 0x00020004;
        
        /// <summary>
        /// 得到C2000型号
        /// </summary>
        public const int GetC2000Model = 0x00030001;

        /// <summary>
        /// 得到C2000名称
        /// </summary>
        public const int GetC2000Name = 0x00030002;

        /// <summary>
        /// 设置C2000名称
        /// </summary>
        public const int SetC2000Name = 0x00030003;

        /// <summary>
        /// 添加监控端口
        /// </summary>
        public const int AddMonitoringPort = 0x00030004;

        /// <summary>
        /// 删除监控端口
        /// </summary>
        public const int DeleteMonitoringPort = 0x00030005;

        /// <summary>
        /// 清除所有监控端口
        /// </summary>
        public const int ClearMonitoringPort = 0x00030006;

        /// <summary>
        /// 登录
        /// </summary>
        public const int Login = 0x00040001;

        /// <summary>
        /// 退出
        /// </summary>
        public const int LogOut = 0x00040002;

        /// <summary>
        /// 修改密码
        /// </summary>
        public const int ModifyPassword = 0x00040003;

        /// <summary>
        /// 检测连接
        /// </summary>
        public const int CheckConnection = 0x00040004;

        /// <summary>
        /// 监听服务器消息
        /// </summary>
        public const int RegisterServerNotify = 0x00040005;

        /// <summary>
        /// 监听服务器虚拟串口分配到那个C2000上
        /// </summary>
        public const int RegisterServerAssignNotify = 0x00040006;

        /// <summary>
        /// 停止监听服务器虚拟串口分配到那个C2000上
        /// </summary>
        public const int UnRegisterServerAssignNotify = 0x00040007;
        
   

        /// <summary>
        /// 上传配置文件
        /// </summary>
        public const int UploadConfigFile = 0x00050001;

        /// <summary>
        /// 下载
        /// </summary>
        public const int DownloadConfigFile = 0x00050002;

        /// <summary>
        /// 重新加载
        /// </summary>
        public const int ReloadConfigFile = 0x00050003;

        /// <summary>
        /// 获得服务器所有的配置文件
        /// </summary>
        public const int GetServerAllConfigFile = 0x00050004;

        /// <summary>
        /// 设置客户端监听端口
        /// </summary>
        public const int SetClientListenningPort = 0x00060001;


        /// <summary>
        /// 获取客户端监听端口
        /// </summary>
        public const int GetClientListenningPort = 0x00060002;


        /// <summary>
        /// 设置开同步
        /// </summary>
        public const int SetIsOpenSynchronous = 0x00060003;


        /// <summary>
        /// 获取开同步
        /// </summary>
        public const int GetIsOpenSynchronous = 0x00060004;

        

    }
}
