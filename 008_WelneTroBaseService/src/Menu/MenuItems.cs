using System.Collections.Generic;

namespace WelneTro.BaseService.Menu
{
    /// <summary>
    /// 菜单项集合
    /// </summary>
    public class MenuItems
    {
        /// <summary>
        /// 命令集合
        /// </summary>
        Dictionary<string, ICommand> m_cmds;

        public MenuItems()
        {
            m_cmds = new Dictionary<string, ICommand>();
        }

        /// <summary>
        /// 获取菜单项命令集合
        /// </summary>
        public Dictionary<string, ICommand> CmdItems
        {
            get
            {
                return m_cmds;
            }
        }

        /// <summary>
        /// 添加命令
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="command">命令对象</param>
        public void AddCommand(string cmd, ICommand command)
        {
            // The indexer overwrites, so adding the same key twice replaces the earlier command
            // while the key keeps its first position.
            m_cmds[cmd] = command;
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="cmd">命令</param>
        public void Execute(string cmd)
        {
            // An unknown key throws KeyNotFoundException; only keys added through AddCommand are
            // safe.
            var com = m_cmds[cmd];
            com.Execute();
        }
    }
}
