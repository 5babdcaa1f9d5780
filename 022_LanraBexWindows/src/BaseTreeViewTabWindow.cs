using WelneTro.Tree;

namespace LanraBex.Windows
{
    /// <summary>
    /// A tab window that shows the server's object tree; the object-type popup menus
    /// (IShowObjectType) and the object views are handed the tab and its tree.
    /// </summary>
    public class BaseTreeViewTabWindow : BaseTabWindow
    {
        public UiTreeView TreeView { get; protected set; }
    }
}
