namespace WelneTro
{
    /// <summary>
    /// 设备状态类型
    /// </summary>
    public class DeviceStateType
    {
        /// <summary>
        /// 设备不在线
        /// </summary>
        public const uint DeviceStateOffline = 0x00000000;
        /// <summary>
        /// 设备已连接
        /// </summary>
        public const uint DeviceStateConnected = 0x00000001;
        /// <summary>
        /// 清理本机权限完成
        /// </summary>
        public const uint DeviceStateCleanUpOk = 0x00000004;
        /// <summary>
        /// 已下载了物理卡号
        /// </summary>
        public const uint DeviceStateRegistered = 0x00000008;
        /// <summary>
        /// 参数已配置
        /// </summary>
        public const uint DeviceStateParameterDownload = 0x00000010;
        /// <summary>
        /// 人员权限已清理
        /// </summary>
        public const uint DeviceStateCleared = 0x00000020;
        /// <summary>
        /// 已开门
        /// </summary>
        public const uint DeviceStateDoorOpened = 0x00000040;
        /// <summary>
        /// 人员已下载
        /// </summary>
        public const uint DeviceStatePersonDownload = 0x00000080;
        /// <summary>
        /// 人员下载中
        /// </summary>
        public const uint DeviceStatePersonDownloading = 0x00000100;
        /// <summary>
        /// (相对于人员权限下载而言,门禁一体机是双向的)
        /// 双向下载中
        /// </summary>
        public const uint DeviceStateTwoWay = 0x00000200;
        /// <summary>
        /// 记录已上传
        /// </summary>
        public const uint DeviceStatePouintValueUpload = 0x00000400;
        /// <summary>
        /// 自动模式
        /// </summary>
        public const uint DeviceStateAuto = 0x00000800;
        /// <summary>
        /// 长开模式
        /// </summary>
        public const uint DeviceStateAlwaysOpen = 0x00001000;
        /// <summary>
        /// 撤防模式
        /// </summary>
        public const uint DeviceStateDisarming = 0x00002000;
        /// <summary>
        /// 在自动模式下, 可改成撤防模式
        /// </summary>
        public const uint DeviceStateCanDisarming = 0x00004000;
        /// <summary>
        /// 在自动模式下, 可改成长开模式
        /// </summary>
        public const uint DeviceStateCanAlwaysOpen = 0x00008000;
        /// <summary>
        /// 工作模式错误
        /// </summary>
        public const uint DeviceStateTypeError = 0x01000000;
        /// <summary>
        /// 设备挂起
        /// </summary>
        public const uint DeviceStateDisabled = 0x02000000;
        /// <summary>
        /// Every value in this class is a single bit, so a device state is an OR of several flags
        /// and each one is tested with a mask. DeviceStateOffline is zero, so it cannot be tested
        /// with a mask. It only matches when the whole state equals zero.
        /// </summary>
        public const uint DeviceStateLockdownning = 0x04000000;
        /// <summary>
        /// These four flags take bits 26 to 27 and 28 to 29. DeviceStateRun takes bit 31, the sign
        /// bit of an int, which is why the constants are uint.
        /// </summary>
        public const uint DeviceStateLockdownEnable = 0x08000000;
        public const uint DeviceStateCheckLocked = 0x10000000;
        public const uint DeviceStateLockedPoin = 0x20000000;
        /// <summary>
        /// 设备正常上班
        /// </summary>
        public const uint DeviceStateRun = 0x80000000;
    }
}
