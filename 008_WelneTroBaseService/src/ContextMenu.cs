/*
 * Collects named commands and turns them into a Windows Forms context menu strip, with one item
 * per command key. Commands are stored in a MenuItems collection, and each menu item looks up its
 * command by key when it is clicked.
 */
using WelneTro.BaseService.Menu;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 上下文列表
    /// </summary>
    public class ContextMenu
    {
        /// <summary>
        /// 菜单项
        /// </summary>
        private MenuItems m_items = null;

        /// <summary>
        /// 构建函数
        /// </summary>
        public ContextMenu()
        {
            m_items = new MenuItems();
        }

        /// <summary>
        /// 加载命令
        /// </summary>
        /// <param name="cmdKey">命令的Key</param>
        /// <param name="command">命令对象</param>
        public void Add(string cmdKey, ICommand command)
        {
            // Empty keys and null commands are dropped without notice; a repeated key replaces the
            // earlier command.
            if (!string.IsNullOrEmpty(cmdKey) && command != null)
            {
                m_items.AddCommand(cmdKey, command);
            }
        }

        /// <summary>
        /// 添加命令的集合
        /// </summary>
        /// <param name="cmds">命令的集合</param>
        public void Add(Dictionary<string, ICommand> cmds)
        {
            // Delegates to the single-item Add so the same filtering applies to every entry; a
            // null dictionary throws here.
            foreach (var cmd in cmds.Keys)
            {
                Add(cmd, cmds[cmd]);
            }
        }

        /// <summary>
        /// 生成ContextMenuStrip
        /// </summary>
        /// <returns>生成的ContextMenuStrip</returns>
        public ContextMenuStrip CreateMenu()
        {
            // Each call builds a new strip, so commands added later do not appear in strips that
            // were already created.
            var contextMenuStrip = new ContextMenuStrip();
            var items = m_items.CmdItems;
            foreach (var item in items.Keys)
            {
                var toolStripItems = new ToolStripMenuItem();
                toolStripItems.Text = item;
                // The key serves as both caption and Tag. The click handler resolves the command
                // from the Tag at click time, so a command replaced under the same key after the
                // strip was built is the one that runs.
                toolStripItems.Tag = item;
                toolStripItems.Click += (sender, e) =>
                {
                    m_items.Execute(toolStripItems.Tag.ToString());
                };
                // Commands without an icon get no image.
                toolStripItems.Image = items[item].Icon != null ? items[item].Icon.ToBitmap() : null;
                contextMenuStrip.Items.Add(toolStripItems);
            }

            return contextMenuStrip;
        }
    }
}
