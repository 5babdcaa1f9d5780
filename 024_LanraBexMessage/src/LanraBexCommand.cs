namespace LanraBex.Message
{
    /// <summary>
    /// LanraBex服务器命令号：高16位为命令组，低16位为组内命令号（与LanraBex.MessageSerializer中序列化器的文件名一致）
    /// </summary>
    public enum LanraBexCommand
    {
        LanraBexSetAppShowThresholdPacks = 0x0000000B,
        LanraBexQueryLanraBexAppShowThresholdPacks = 0x0000000C,

        C2000WriteExtensionConfigFeedBack = 0x0000F001,
        C2000GetChannelConfigFeedback = 0x0000F002,
        C2000SetChannelConfigFeedBack = 0x0000F003,
        C2000UploadFeedback = 0x0000F004,

        LanraBexGetINFO2 = 0x0001F001,

        LanraBexGetConnected = 0x00020001,
        LanraBexGetSearchedDevices = 0x00020002,
        LanraBexGetSearchedConnected = 0x00020003,

        LanraBexDisconnected = 0x0002F001,
        LanraBexConnected = 0x0002F002,
        LanraBexC2000GetFileStreamNotifyToAll = 0x0002F003,
        LanraBexDownloadC2000FileFromFtpTransfered_Notify = 0x0002F004,
        LanraBexC2000GetFileStreamBytesNotify = 0x0002F005,
        LanraBexFileSaveNotifyToAll = 0x0002F006,

        LanraBexGetC2000Name = 0x00030002,
        LanraBexSetC2000Name = 0x00030003,
        LanraBexGetC2000TimeSyncInfoYZ = 0x00030004,
        LanraBexSetC2000TimeSyncPackRestartDevice = 0x00030005,
        LanraBexSetHostCOMPropertyBytes = 0x00030006,

        QueryConfigFile = 0x00050001,
        QueryConfigFile_Feedback = 0x00050002,
        CopyConfigFile_Feedback = 0x00050003,
        QueryAllConfigName_Feedback = 0x00050004,

        LanraBexQueryC2000Model = 0x00060003,
        LanraBexGetC2000Online = 0x00060004,
    }
}
