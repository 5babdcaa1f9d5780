using System.Collections.Generic;
using WelneTro.Tree;
using WelneTro.UiObject;
using System.Windows.Controls;
using LanraBex.Windows;


namespace LanraBex.Windows
{
    /// <summary>
    /// Contract each tree node kind implements to supply its context menu; implementations are
    /// looked up by UiClassID through the dictionary passed to Initialize.
    /// </summary>
    public interface IShowObjectType
    {
        /// <summary>
        /// 每种节点对象初始化时需要调用的方法，进行包括共用菜单的指向、表单和树对象的传递，属性的设置等工作
        /// </summary>
        void Initialize(UiTreeView treeView, string menuXml, BaseTreeViewTabWindow tabForm, Dictionary<UiClassID, IShowObjectType> showObjectTypes);

        /// <summary>
        /// 对于共享菜单对象，由一个对象实例做菜单，其他对象不再产生菜单或初始化菜单对象
        /// </summary>
        ContextMenu GetMenus();          //得到菜单对象实体
        /// <summary>
        /// 由节点传递根据节点的属性判断产生菜单
        /// </summary>
        ContextMenu GetMenus(UiTreeDataNode currentNode);      //得到菜单对象实体    

        /// <summary>
        /// 菜单应用的类型属性
        /// </summary>
        HashSet<UiClassID> EnableSubClassIDSet { get; set; }

        /// <summary>
        /// 菜单中排除不应用的类型属性
        /// </summary>
        HashSet<UiClassID> DisableSubClassIDSet { get; set; }

        /// <summary>
        /// 是否扩展到下一级节点
        /// </summary>
        bool IsApplyToSubs { get; set; }                   

        /// <summary>
        /// 符合节点类：
        /// 1、只是基类一样不行；
        /// 2、是枚举类型中有的一样可以。
        /// </summary>
        bool ShouldApplyTo(UiClassID uiClassID);         

        /// <summary>
        /// Returns the given menu adjusted for this node kind, so one shared menu can serve several
        /// node types instead of each building its own.
        /// </summary>
        ContextMenu AdjustContextMenu(ContextMenu popupMenu);       //判断该菜单是否已生成，如生成直接返回，否则产生菜单实体
    }
}
