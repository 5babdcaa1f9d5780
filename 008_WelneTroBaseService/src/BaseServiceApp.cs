using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 基础服务程序: 单例的托盘程序, 托盘图标的右键菜单由ContextMenu生成; 服务端/客户端管理器在构造时按类型登记在这里
    /// </summary>
    public class BaseServiceApp
    {
        /// <summary>
        /// 服务端管理器字典(管理器类型 -> 管理器)
        /// </summary>
        internal static Dictionary<Type, object> s_baseServerManagerDic = new Dictionary<Type, object>();

        /// <summary>
        /// 客户端管理器字典(管理器类型 -> 管理器)
        /// </summary>
        internal static Dictionary<Type, object> s_baseClientManagerDic = new Dictionary<Type, object>();

        private static readonly object s_lock = new object();
        private static BaseServiceApp s_singleInstance;

        /// <summary>
        /// 托盘图标
        /// </summary>
        private NotifyIcon m_notifyIcon;

        /// <summary>
        /// 获取单例
        /// </summary>
        public static BaseServiceApp SingleInstance
        {
            get
            {
                lock (s_lock)
                {
                    if (s_singleInstance == null)
                    {
                        s_singleInstance = new BaseServiceApp();
                    }
                }
                return s_singleInstance;
            }
        }

        private BaseServiceApp()
        {
        }

        /// <summary>
        /// 退出菜单项的图标
        /// </summary>
        public Icon ExitIcon { get; set; }

        /// <summary>
        /// 设置菜单项的图标
        /// </summary>
        public Icon SettingIcon { get; set; }

        /// <summary>
        /// 显示托盘图标并运行消息循环, 直到ExitApplication被调用
        /// </summary>
        /// <param name="icon">托盘图标</param>
        /// <param name="text">托盘图标的提示文字</param>
        /// <param name="contextMenu">托盘图标的右键菜单</param>
        public void Run(Icon icon, string text, ContextMenu contextMenu)
        {
            m_notifyIcon = new NotifyIcon();
            m_notifyIcon.Icon = icon;
            m_notifyIcon.Text = text;
            if (contextMenu != null)
            {
                m_notifyIcon.ContextMenuStrip = contextMenu.CreateMenu();
            }
            m_notifyIcon.Visible = true;

            Application.Run();
        }

        /// <summary>
        /// 退出程序: 去掉托盘图标, 结束消息循环
        /// </summary>
        public void ExitApplication()
        {
            TestHelper.OutputMsg("退出服务程序", true);

            NotifyIcon notifyIcon = m_notifyIcon;
            m_notifyIcon = null;
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }

            Application.Exit();
        }
    }
}
