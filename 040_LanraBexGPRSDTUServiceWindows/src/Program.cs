using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using WelneTro.BaseService;
using WelneTro.BaseService.Command;
using WelneTro.Utility.MultiLanguage;
using LanraBex.GPRSDTUService.Processing;

namespace LanraBex.GPRSDTUService.Windows
{
    /// <summary>
    /// GPRS DTU 服务的启动
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            SettingInfo settingInfo = SettingManager.Single.GetSettingInfo();

            //消息管理器先在主线程建好
            var dtuDeviceManager = DTUDeviceManager.Single;
            var dtuMessageManager = DTUMessageManager.Single;
            var lanrabexMessageManager = LANRABEXMessageManager.Single;

            //DTU设备连接
            DTUProtocolHandler dtuHandler = new DTUProtocolHandler();
            dtuHandler.ClientManager.StartListen(settingInfo.ListenIP, settingInfo.DTUPort);

            //GPRS DTU 工具连接
            WSProtocolHandler wsHandler = new WSProtocolHandler();
            wsHandler.ClientManager.StartListen(settingInfo.ListenIP, settingInfo.WSPort);

            //每个映射端口一个虚拟串口监听
            LANRABEXProtocolHandler.StartListen(DTUMappingConfig.Single.GetMappingConfig().Values);

            //Http升级服务
            DeviceUpgradeHelper.Single.Start(settingInfo.UpgradePort);

            //托盘程序(退出；服务没有可设置的选项)，直到退出。退出确认是WPF对话框(UiMessageBox)，要有WPF的Application对象才显示；Mono没有WPF
            if (Type.GetType("Mono.Runtime") == null)
            {
                NewWpfApplication();
            }
            WelneTro.BaseService.ContextMenu menu = new WelneTro.BaseService.ContextMenu();
            menu.Add(MultiLanguageHelper.GetMultiLanguage("Common.Exit"), new ExitCommand());
            BaseServiceApp.SingleInstance.Run(SystemIcons.Application, "GPRS DTU 服务", menu);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void NewWpfApplication()
        {
            new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
        }
    }
}
