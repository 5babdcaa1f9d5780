namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU的消息ID
    /// </summary>
    public class DTUMessageID
    {
        /// <summary>
        /// 设置帐号 命令
        /// </summary>
        public const int DTUM_0x0000FF01 = (int)0x0000FF01;

        /// <summary>
        /// 设置密码 命令
        /// </summary>
        public const int DTUM_0x0000FF02 = (int)0x0000FF02;

        /// <summary>
        /// 设置DTU服务器地址 命令
        /// </summary>
        public const int DTUM_0x0000FF03 = (int)0x0000FF03;

        /// <summary>
        /// 设置APN接入点 命令
        /// </summary>
        public const int DTUM_0x0000FF04 = (int)0x0000FF04;

        /// <summary>
        /// 系统重启动 命令
        /// </summary>
        public const int DTUM_0x0000FF05 = (int)0x0000FF05;

        /// <summary>
        /// 恢复出厂化设置 命令
        /// </summary>
        public const int DTUM_0x0000FF06 = (int)0x0000FF06;

        /// <summary>
        /// 获取当前参数 命令
        /// </summary>
        public const int DTUM_0x0000FF07 = (int)0x0000FF07;

        /// <summary>
        /// 获取当前信号强度 命令
        /// </summary>
        public const int DTUM_0x0000FF08 = (int)0x0000FF08;

        /// <summary>
        /// 重建TCP链接
        /// </summary>
        public const int DTUM_0x0000FF09 = (int)0x0000FF09;

        /// <summary>
        /// 设置心跳间隔 命令
        /// </summary>
        public const int DTUM_0x0000FF0A = (int)0x0000FF0A;

        /// <summary>
        /// 设置数据间隔 命令
        /// </summary>
        public const int DTUM_0x0000FF0B = (int)0x0000FF0B;

        /// <summary>
        /// 设置传感器下发 命令
        /// </summary>
        public const int DTUM_0x0000FF0C = (int)0x0000FF0C;

        /// <summary>
        /// 设置心跳包内容 命令
        /// </summary>
        public const int DTUM_0x0000FF0D = (int)0x0000FF0D;

        /// <summary>
        /// 设置STORM PORT 命令
        /// </summary>
        public const int DTUM_0x0000FF0E = (int)0x0000FF0E;

        /// <summary>
        /// 设置时区 命令
        /// </summary>
        public const int DTUM_0x0000FF0F = (int)0x0000FF0F;

        /// <summary>
        /// 设置发送短信的手机号码 命令
        /// </summary>
        public const int DTUM_0x0000FF10 = (int)0x0000FF10;

        /// <summary>
        /// 设置DTU 时间 命令
        /// </summary>
        public const int DTUM_0x0000FF11 = (int)0x0000FF11;

        /// <summary>
        /// 设置DTU 模拟量采集 命令
        /// </summary>
        public const int DTUM_0x0000FF12 = (int)0x0000FF12;

        /// <summary>
        /// 设置DTU 开关量采采集 命令
        /// </summary>
        public const int DTUM_0x0000FF13 = (int)0x0000FF13;

        /// <summary>
        /// 设置DTU 开关量输出 命令
        /// </summary>
        public const int DTUM_0x0000FF14 = (int)0x0000FF14;

        /// <summary>
        /// 设置DTU 传感器告警 命令
        /// </summary>
        public const int DTUM_0x0000FF15 = (int)0x0000FF15;

        /// <summary>
        /// 设置DTU 报警短信重发 命令
        /// </summary>
        public const int DTUM_0x0000FF16 = (int)0x0000FF16;

        /// <summary>
        /// DTU 读取当前时间 命令
        /// </summary>
        public const int DTUM_0x0000FF17 = (int)0x0000FF17;

        /// <summary>
        /// DTU 模拟量读取 命令
        /// </summary>
        public const int DTUM_0x0000FF18 = (int)0x0000FF18;

        /// <summary>
        /// DTU 开关量读取 命令
        /// </summary>
        public const int DTUM_0x0000FF19 = (int)0x0000FF19;

        /// <summary>
        /// DTU 开关量输出 命令
        /// </summary>
        public const int DTUM_0x0000FF1A = (int)0x0000FF1A;

        /// <summary>
        /// DTU响应设置帐号 命令
        /// </summary>
        public const int DTUM_0x0000FF81 = (int)0x0000FF81;

        /// <summary>
        /// DTU响应设置密码 命令
        /// </summary>
        public const int DTUM_0x0000FF82 = (int)0x0000FF82;

        /// <summary>
        /// DTU响应设置DTU服务器地址 命令
        /// </summary>
        public const int DTUM_0x0000FF83 = (int)0x0000FF83;

        /// <summary>
        /// DTU响应设置APN接入点 命令
        /// </summary>
        public const int DTUM_0x0000FF84 = (int)0x0000FF84;

        /// <summary>
        /// DTU响应系统重启动 命令
        /// </summary>
        public const int DTUM_0x0000FF85 = (int)0x0000FF85;

        /// <summary>
        /// DTU响应恢复出厂化设置 命令
        /// </summary>
        public const int DTUM_0x0000FF86 = (int)0x0000FF86;

        /// <summary>
        /// DTU响应获取当前参数 命令
        /// </summary>
        public const int DTUM_0x0000FF87 = (int)0x0000FF87;

        /// <summary>
        /// DTU响应获取当前信号强度 命令
        /// </summary>
        public const int DTUM_0x0000FF89 = (int)0x0000FF89;

        /// <summary>
        /// DTU响应重建TCP链接
        /// </summary>
        public const int DTUM_0x0000FF8A = (int)0x0000FF8A;

        /// <summary>
        /// DTU响应设置传感器下发 命令
        /// </summary>
        public const int DTUM_0x0000FF8B = (int)0x0000FF8B ;

        /// <summary>
        /// DTU响应数字值读取 命令
        /// </summary>
        public const int DTUM_0x0000FF8C = (int)0x0000FF8C;
    }
}
