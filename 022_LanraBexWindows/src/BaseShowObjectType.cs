/*
 * Builds WPF context menus for tree nodes from an XML file and routes their clicks by reflection
 * to methods of the concrete subclass. Initialize stores the tree view, the XML path, the tab
 * window and a dictionary from class id to handler that can be shared with other holders, and
 * hooks the tree's preview right-click. On right-click the handler finds the clicked list item and
 * selects it. It resolves a handler for the node's object class, using a handler registered for a
 * base class when no exact one exists, and puts that handler's menu on the tree. GetMenus builds
 * the menu once, caches it, and on each request enables or disables the items marked as not
 * allowed on multi-level nodes. BuildMenuItems turns nested menu elements into controls and
 * records names, icons, click data and multi-level restrictions in the instance's collections.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;

using WelneTro;
using WelneTro.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using System.Reflection;
using System.IO;
using LanraBex.Helper;
using System.Windows.Media;
using WelneTro.Common;
using WelneTro.Services;
using WelneTro.TreeView.Tree;
using WelneTro.Utility.MultiLanguage;


namespace LanraBex.Windows
{
    /// <summary>
    /// Abstract base: the methods named by invokeMethod attributes in the menu XML are looked up on
    /// the runtime subclass, which can also override the class filter, the menu adjustment and the
    /// show hook.
    /// </summary>
    public abstract class BaseShowObjectType : IShowObjectType
    {
        /// <summary>
        /// 获得一个树的节点是否满足右键菜单人机绑定条件
        /// </summary>
        /// <returns></returns>
        protected virtual bool ShouldApplyToClass(UiClassID uiClassID)
        {
            // By default the menu applies to every class id.
            return true;
        }

        /// <summary>
        /// By default the menu is used unchanged.
        /// </summary>
        protected virtual ContextMenu AdjustPopupMenu(ContextMenu popupMenu)
        {
            return popupMenu;
        }

        /// <summary>
        /// Public entry so callers going through IShowObjectType reach the subclass override.
        /// </summary>
        public bool ShouldApplyTo(UiClassID uiClassID)
        {
            return ShouldApplyToClass(uiClassID);
        }

        public ContextMenu AdjustContextMenu(ContextMenu popupMenu)
        {
            return AdjustPopupMenu(popupMenu);
        }
        
        /// <summary>
        /// Menu cached by the first GetMenus call with a non-empty MenuXml; nothing in this class
        /// clears it, so a later Initialize with another MenuXml keeps the earlier menu.
        /// </summary>
        private ContextMenu _contextMenu;
        /// <summary>
        /// Cache from invokeMethod name to resolved method, created on first click; a name with no
        /// matching method is cached as null and is then ignored on every later click.
        /// </summary>
        private Dictionary<string, MethodInfo> m_dicMethods;
        /// <summary>
        /// 右键菜单项名称和菜单的对应表 
        /// </summary>
        private Dictionary<string, Control> m_dicBarItems = new Dictionary<string, Control>();

        /// <summary>
        /// 右键菜单图标集合
        /// </summary>
        private Dictionary<Uri, Image> m_dicUriImage = new Dictionary<Uri, Image>();

        /// <summary>
        /// 路径和Menu对应的缓存
        /// </summary>
        private Dictionary<string, ContextMenu> m_dicFileMenu = new Dictionary<string, ContextMenu>();

        /// <summary>
        /// 多级相关的原料的右键菜单名
        /// </summary>
        private List<Control> m_listMultiLevelService = new List<Control>();

        /// <summary>
        /// Built with no current node, so the ParentID filter and the multi-level disabling inside
        /// CreateMenu do not apply here; GetMenus(node) applies the multi-level state afterwards.
        /// </summary>
        public virtual ContextMenu GetMenus()
        {
            if (string.IsNullOrEmpty(MenuXml))
                return null;

            if (_contextMenu == null)
            {
                _contextMenu = CreateMenu(MenuXml);
            }

            return _contextMenu;
        }

        /// <summary>
        /// Called for the node under the mouse; returns null when no menu XML is configured.
        /// </summary>
        public ContextMenu GetMenus(UiTreeDataNode currentNode)
        {
            if (string.IsNullOrEmpty(MenuXml))
                return null;

            _contextMenu = GetMenus();
            // ResetContextMenuByFilter returns the cached _contextMenu field when the menu is
            // non-null, so the same menu object is shared by every node.
            _contextMenu = ResetContextMenuByFilter(MenuXml, _contextMenu, currentNode);

            if (currentNode != null && _contextMenu != null)
            {
                // Because the menu is shared, items flagged MultiLevelEnabled="false" must be
                // switched both ways each time: disabled when the node's ServerNO differs from its
                // TopLevelServerNO, re-enabled otherwise, or a state set for one node would stay
                // for the next.
                if (currentNode.ServerNO != currentNode.TopLevelServerNO)
                {
                    foreach (Control it in m_listMultiLevelService)
                    {
                        it.IsEnabled = false;
                    }
                }
                else
                {
                    foreach (Control it in m_listMultiLevelService)
                    {
                        it.IsEnabled = true;
                    }
                }
            }

            // With a non-empty MenuXml the menu is never null here, because CreateMenu always
            // returns a ContextMenu, so the hook runs on every such request.
            OnShowMenu();
            return _contextMenu;
        }

        /// <summary>
        /// 菜单显示事件
        /// </summary>
        protected virtual void OnShowMenu()
        {

        }

        #region Menu click event
        /// <summary>
        /// Finds a public or non-public instance method named invokeMethod on the runtime type,
        /// trying the signatures (MenuItem, Dictionary&lt;string,string&gt;), then (MenuItem), then
        /// no parameters, and passes only as many arguments as the found method takes.
        /// </summary>
        protected virtual void ClickHandler(MenuItem sender, string invokeMethod, Dictionary<string, string> datas)
        {
            if (m_dicMethods == null)
                m_dicMethods = new Dictionary<string, MethodInfo>();

            MethodInfo method;
            if (!m_dicMethods.TryGetValue(invokeMethod, out method))
            {
                method = this.GetType().GetMethod(invokeMethod, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
                                                  null, new Type[] { typeof(MenuItem), typeof(Dictionary<string, string>) }, null);
                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
                                                  null, new Type[] { typeof(MenuItem) }, null);
                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
                                                  null, new Type[] { }, null);

                // Plain Add is fine because TryGetValue just missed this key.
                m_dicMethods.Add(invokeMethod, method);
            }

            if (method != null)
            {
                // Example: a handler declared as Foo(MenuItem item) has one parameter, so it is
                // invoked with just the clicked item and datas is dropped; datas itself is null
                // when the menu element had no child elements.
                int paramcount = method.GetParameters().Length;
                List<object> args = new List<object>();

                if (paramcount >= 1)
                {
                    args.Add(sender);
                }
                if (paramcount >= 2)
                {
                    args.Add(datas);
                }
                // Exceptions thrown inside the invoked handler arrive wrapped in a
                // TargetInvocationException.
                method.Invoke(this, args.ToArray());
            }
        }
        #endregion

        public UiTreeView TreeView
        {
            get;
            protected set;
        }

        /// <summary>
        /// Passed to XDocument.Load, so it is a file path or URI; null or empty means this handler
        /// has no menu.
        /// </summary>
        public string MenuXml
        {
            get;
            private set;
        }

        public BaseTreeViewTabWindow TabForm
        {
            get;
            private set;
        }

        /// <summary>
        /// 扩展对象类型的类型
        /// </summary>
        public HashSet<UiClassID> EnableSubClassIDSet { get; set; }

        /// <summary>
        /// 排除对象类型的类型
        /// </summary>
        public HashSet<UiClassID> DisableSubClassIDSet { get; set; }

        /// <summary>
        /// 可应用到基类树模型的对应类
        /// </summary>
        public bool IsApplyToSubs { get; set; }

        /// <summary>
        /// Guards the right-click subscription per instance, so a second Initialize call does not
        /// subscribe again, even with a different tree view.
        /// </summary>
        private bool m_menuEventAdded;

        /// <summary>
        /// The class-id dictionary is kept by reference; GetShowObjectType adds resolved fallbacks
        /// to it, and those entries become visible to every holder of the same dictionary.
        /// </summary>
        public virtual void Initialize(UiTreeView treeView, String menuXml, BaseTreeViewTabWindow tabWindow, Dictionary<UiClassID,IShowObjectType> showObjectTypes)
        {
            this.m_showObjectTypes = showObjectTypes;
            TreeView = treeView;
            MenuXml = menuXml;
            TabForm = tabWindow;
            if (treeView != null && !m_menuEventAdded)
            {
                m_menuEventAdded = true;
                // Removing the same handler first keeps it from being attached twice to this tree.
                treeView.PreviewMouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(treeView_PreviewMouseRightButtonDown);
                treeView.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(treeView_PreviewMouseRightButtonDown);
            }
            if (string.IsNullOrEmpty(MenuXml))
            {
                return;
            }

        }

        private void treeView_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DependencyObject ovp;
            UiTreeListItem uvp = null;
            // Hit-tests at the mouse position relative to the tree to find which visual was
            // clicked.
            HitTestResult hr = VisualTreeHelper.HitTest(this.TreeView, e.GetPosition(this.TreeView));

            if (hr != null)
            {
                ovp = hr.VisualHit;
                // Walks up the visual parents, starting from the parent of the hit visual, until
                // the first UiTreeListItem; the hit visual itself is never tested.
                while (ovp != null)
                {
                    ovp = VisualTreeHelper.GetParent(ovp);
                    if (ovp != null)
                    {
                        if (ovp is UiTreeListItem)
                        {
                            uvp = ovp as UiTreeListItem;
                            break;
                        }
                    }
                }

                // Clears any previous menu first, so a node that gets no menu shows none instead
                // of the last node's menu.
                this.TreeView.ContextMenu = null;
                if (null == uvp)
                    return;

                UiTreeNode uinode = uvp.Node as UiTreeNode;
                uinode.IsActive = true;
                uinode.IsSelected = true;
                
                // A menu is shown only for a node with object info whose Id is not -1, whose
                // server node exists and is not virtual, and only when the class dictionary is
                // set.
                if (uinode != null && uinode.DataNode != null && uinode.DataNode.ObjectInfo != null && uinode.DataNode.ObjectInfo.Id != -1
                    && uinode.DataNode.ServerNode != null && !uinode.DataNode.ServerNode.IsVirtual && m_showObjectTypes!=null)//辅料无序虚拟节点
                {
                    ContextMenu menu;
                    UiClassID uiClassId = uinode.DataNode.ObjectInfo.ObjectClassId;

                    // Looks up the handler for the clicked node's class, which may be another
                    // handler object than this one.
                    IShowObjectType showObjectType = GetShowObjectType(uiClassId);

                    if (showObjectType != null)
                    {
                        //获得树节点右键菜单
                        menu = showObjectType.GetMenus(uinode.DataNode);

                        // Both the menu and the class filter come from the resolved handler, not
                        // from this instance.
                        if (menu != null && showObjectType.ShouldApplyTo(uiClassId))
                        {
                            menu = showObjectType.AdjustContextMenu(menu);
                            this.TreeView.ContextMenu = menu;
                        }
                    }
                }
            }
            // Reached on every path except the early return for a hit with no UiTreeListItem
            // ancestor.
            e.Handled = true; //去掉右键选中的效果，在业务窗体右键操作时鼠标焦点无效导致操作不执行
        }


        /// <summary>
        /// Tries an exact match first; the base-class fallback runs only when both
        /// EnableSubClassIDSet and DisableSubClassIDSet of this instance are non-null.
        /// </summary>
        private IShowObjectType GetShowObjectType(UiClassID uiClassID)
        {
            IShowObjectType outShowObjectType = null;

            if (m_showObjectTypes != null)
            {
                m_showObjectTypes.TryGetValue(uiClassID, out outShowObjectType);

                //如果未找到具体的对象类型，则取上级类型
                if (outShowObjectType == null && EnableSubClassIDSet != null && DisableSubClassIDSet != null)
                {
                    // The outer loop takes the first handler with IsApplyToSubs whose key is a
                    // base of uiClassID. The inner loop then uses up the same enumerator,
                    // replacing the choice only with a later key that derives from the current
                    // one. Example: with keys in the order 菜品, 热菜 and a 红烧鳕鱼 node deriving from
                    // both, 菜品 is picked first, then 热菜 replaces it because 热菜 derives from 菜品.
                    // The Enable and Disable checks depend only on uiClassID, so they decide the
                    // same way for every candidate.
                    UiClassID handledUiClassID; //依次递归上层基类的类型，直到循环后最小上层的基类 如“红烧鳕鱼” -> 热菜 -> 菜品
                    Dictionary<UiClassID, IShowObjectType>.Enumerator dicEnumerator = m_showObjectTypes.GetEnumerator();

                    while (dicEnumerator.MoveNext())
                    {
                        KeyValuePair<UiClassID, IShowObjectType> dic = dicEnumerator.Current;

                        //发现基类是可应用到 且 当前对象类型uiClassID是dic基类的派生类的 对象实例
                        if (dic.Value.IsApplyToSubs && uiClassID.IsDerivedFrom(dic.Key))
                        {
                            //如果筛选后，只起效为指定的基类
                            if (EnableSubClassIDSet.Count == 0 || IsDescendantOfAnyInSet(uiClassID, EnableSubClassIDSet))
                            {
                                //如果筛选后，屏蔽包含指定的基类类型
                                if (!IsDescendantOfAnyInSet(uiClassID, DisableSubClassIDSet))
                                {
                                    //记录当前最小层级基类，即已递归过的基类类型
                                    handledUiClassID = dic.Key;
                                    outShowObjectType = dic.Value;

                                    //依次迭代其他类型对象
                                    while (dicEnumerator.MoveNext())
                                    {
                                        dic = dicEnumerator.Current;

                                        //发现基类是可应用到 且 当前对象类型uiClassID是dic基类的派生类的 对象实例
                                        if (dic.Value.IsApplyToSubs
                                            && uiClassID.IsDerivedFrom(dic.Key)
                                            && dic.Key.IsDerivedFrom(handledUiClassID)
                                            ) //dic.Key肯定是level比较高的的基类
                                        {
                                            //如果筛选后，只起效为指定的基类
                                            if (EnableSubClassIDSet.Count == 0 || IsDescendantOfAnyInSet(uiClassID, EnableSubClassIDSet))
                                            {
                                                //如果筛选后，屏蔽包含指定的基类类型
                                                if (!IsDescendantOfAnyInSet(uiClassID, DisableSubClassIDSet))
                                                {
                                                    handledUiClassID = dic.Key;
                                                    outShowObjectType = dic.Value;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Stores the fallback under the exact class id so the next lookup hits TryGetValue
                // directly; this runs after the enumeration has ended, and the ContainsKey check
                // keeps Add from throwing when the exact lookup had already succeeded.
                if (outShowObjectType != null && !m_showObjectTypes.ContainsKey(uiClassID))
                {
                    m_showObjectTypes.Add(uiClassID, outShowObjectType);
                }
            }

            return outShowObjectType;
        }

        /// <summary>
        /// Returns false for a null or empty set; otherwise true as soon as uiClassID IsDerivedFrom
        /// any member of the set.
        /// </summary>
        private bool IsDescendantOfAnyInSet(UiClassID uiClassID, HashSet<UiClassID> classIDSet)
        {
            bool isDescendant = false;

            if (classIDSet != null && classIDSet.Count > 0)
            {
                foreach (UiClassID item in classIDSet)
                {
                    if (uiClassID.IsDerivedFrom(item))
                    {
                        isDescendant = true;
                        break;
                    }
                }
            }

            return isDescendant;
        }

        /// <summary>
        /// Shared map from class id to handler, set by Initialize and extended by
        /// GetShowObjectType.
        /// </summary>
        protected Dictionary<UiClassID, IShowObjectType> m_showObjectTypes;


        #region Load Extension Menus

        /// <summary>
        /// 生成菜单(每次右键都重新生成)
        /// </summary>
        /// <param name="showObjectTypeXmlFile"></param>
        /// <returns></returns>
        protected virtual ContextMenu CreateMenu(string showObjectTypeXmlFile, UiTreeDataNode currentNode = null)
        {
            //菜单Items过滤容器
            m_listMultiLevelService.Clear();

            // A ContextMenu is returned even when loading fails, so callers get an empty or partly
            // filled menu rather than null.
            ContextMenu _currentMenu = new ContextMenu();

            try
            {
                ((System.ComponentModel.ISupportInitialize)(_currentMenu)).BeginInit();

                XDocument _document = XDocument.Load(showObjectTypeXmlFile);
                // If any level holds an unrecognised type, BuildMenuItems returns null for that
                // level, the foreach throws a NullReferenceException, and the catch below reports
                // it.
                Control[] newMenuItems = BuildMenuItems(_document.Root, currentNode);
                foreach (Control _menu in newMenuItems)
                {
                    _currentMenu.Items.Add(_menu);

                    //设置多级菜单的状态
                    if (currentNode != null && currentNode.TopLevelServerNO != currentNode.ServerNO && m_listMultiLevelService.Contains(_menu))
                    {
                        // Only top-level items are checked here; nested items in the multi-level
                        // list are switched later by GetMenus(node).
                        _menu.IsEnabled = false;
                    }
                }

                ((System.ComponentModel.ISupportInitialize)(_currentMenu)).EndInit();
            }
            catch (Exception ex)
            {
                // Failures are reported through OutputErrorMsg and not rethrown.
                WelneTro.TestHelper.OutputErrorMsg(string.Format("生成右键菜单失败,原因:{0}", ex.Message), true);
            }
            return _currentMenu;
        }

        /// <summary>
        /// 生成菜单(第一次生成，则放入缓存，下次右键时则取缓存中的菜单)
        /// </summary>
        /// <param name="showObjectTypeXmlFile"></param>
        /// <returns></returns>
        protected virtual ContextMenu CreateMenuV2(string showObjectTypeXmlFile, UiTreeDataNode currentNode = null)
        {
            // Returns the menu cached for this path when there is one, and otherwise builds the
            // menu and stores it under the path.
            ContextMenu _currentMenu = null;
            try
            {
                //找出每次点击鼠标时，重新构建的菜单缓存，点击事件由菜单配置文件的ServerNO标签决定
                if (m_dicFileMenu.TryGetValue(showObjectTypeXmlFile, out _currentMenu))
                {
                    // On a cache hit the multi-level state is read from TreeView.FocusedNode, not
                    // currentNode; a missing tree, focused node or data node throws and ends in
                    // the catch.
                    if (_currentMenu.Items.Count > 0)
                    {
                        if (TreeView.FocusedNode.DataNode.ServerNO != TreeView.FocusedNode.DataNode.TopLevelServerNO)
                        {
                            // Every top-level entry is cast to Control, which holds because
                            // BuildMenuItems only creates MenuItem and Separator controls.
                            foreach (Control _menu in _currentMenu.Items)
                            {
                                if (m_listMultiLevelService.Contains(_menu))
                                {
                                    _menu.IsEnabled = false;
                                }
                            }
                        }
                        else
                        {
                            foreach (Control _menu in _currentMenu.Items)
                            {
                                 // Enables every top-level item, not only the flagged ones; items
                                 // with isEnabled="false" were never built, so nothing is wrongly
                                 // shown.
                                 _menu.IsEnabled = true;
                            }
                        }
                    }
                    return _currentMenu;
                }

                // The multi-level list only ever holds items of the menu built last, so the cached
                // branch above only finds items of that menu.
                m_listMultiLevelService.Clear();

                _currentMenu = new ContextMenu();
                ((System.ComponentModel.ISupportInitialize)(_currentMenu)).BeginInit();

                XDocument _document = XDocument.Load(showObjectTypeXmlFile);
                Control[] newMenuItems = BuildMenuItems(_document.Root, currentNode);
                foreach (Control _menu in newMenuItems)
                {
                    _currentMenu.Items.Add(_menu);

                    //设置多级菜单的状态
                    if (currentNode != null && currentNode.TopLevelServerNO != currentNode.ServerNO && m_listMultiLevelService.Contains(_menu))
                    {
                        _menu.IsEnabled = false;
                    }
                }

                ((System.ComponentModel.ISupportInitialize)(_currentMenu)).EndInit();

                // TryGetValue has just missed, so the key is normally absent; the check keeps Add
                // from throwing.
                if (m_dicFileMenu.ContainsKey(showObjectTypeXmlFile))
                {
                    m_dicFileMenu.Remove(showObjectTypeXmlFile);
                }
                m_dicFileMenu.Add(showObjectTypeXmlFile, _currentMenu);
            }
            catch (Exception ex)
            {
                WelneTro.TestHelper.OutputErrorMsg(string.Format("生成右键菜单失败,原因:{0}", ex.Message), true);
            }
            return _currentMenu;
        }

        /// <summary>
        /// 生成菜单(第一次生成，则放入缓存，下次右键时则取缓存中的菜单) 只全部启用菜单
        /// </summary>
        /// <param name="showObjectTypeXmlFile"></param>
        /// <returns></returns>
        protected virtual ContextMenu CreateMenuEx(string showObjectTypeXmlFile, UiTreeDataNode currentNode = null)
        {
            //菜单Items过滤容器
            m_listMultiLevelService.Clear();

            // Always rebuilds without reading the cache, but still stores the result under the
            // path, so a later CreateMenuV2 call for that path returns this menu.
            ContextMenu _currentMenu = new ContextMenu();

            try
            {
                _currentMenu = new ContextMenu();
                ((System.ComponentModel.ISupportInitialize)(_currentMenu)).BeginInit();

                XDocument _document = XDocument.Load(showObjectTypeXmlFile);
                Control[] newMenuItems = BuildMenuItems(_document.Root, currentNode);
                foreach (Control _menu in newMenuItems)
                {
                    _currentMenu.Items.Add(_menu);

                    //设置多级菜单的状态
                    if (currentNode != null && currentNode.TopLevelServerNO != currentNode.ServerNO && m_listMultiLevelService.Contains(_menu))
                    {
                        _menu.IsEnabled = false;
                    }
                }

                ((System.ComponentModel.ISupportInitialize)(_currentMenu)).EndInit();

                if (m_dicFileMenu.ContainsKey(showObjectTypeXmlFile))
                {
                    m_dicFileMenu.Remove(showObjectTypeXmlFile);
                }
                m_dicFileMenu.Add(showObjectTypeXmlFile, _currentMenu);
 
            }
            catch (Exception ex)
            {
                WelneTro.TestHelper.OutputErrorMsg(string.Format("生成右键菜单失败,原因:{0}", ex.Message), true);
            }
            return _currentMenu;
        }


        /// <summary>
        /// 根据树模型中节点类型，用过滤条件重绑定上下文菜单
        /// </summary>
        /// <param name="contextMenu">原始菜单</param>
        /// <param name="showObjectTypeXmlFile">配置的菜单路径XML文件</param>
        /// <param name="currentNode">被当前右键选中的树节点数据对象</param>
        /// <returns>有效菜单</returns>
        private ContextMenu ResetContextMenuByFilter(string showObjectTypeXmlFile, ContextMenu _currentMenu, UiTreeDataNode currentNode)
        {
            // Returns null for a null menu; otherwise returns the _contextMenu field, which in
            // GetMenus(node) is the same object that was passed in.
            if (_currentMenu == null)
            {
                return _currentMenu;
            }

            return _contextMenu;
        }

        /// <summary>
        /// Walks existing menu items and matches each one to an XML menu element whose translated
        /// text equals the item's header, removing items whose ParentID differs from parentID.
        /// </summary>
        private void RebuildWithContextMenuAndXml(ItemCollection menuItems, XElement menuDocument, int parentID)
        {
            if (menuItems == null || menuDocument == null)
                return;

            // Runs backwards so RemoveAt(i) does not shift items that have not been visited yet.
            for (int i = menuItems.Count - 1; i >= 0; i--)
            {
                Object menu = menuItems[i];


                if (!(menu is MenuItem))
                    continue;

                // Items are matched by header text, so two items with the same translated text
                // match the same XML elements.
                string _menuText = ((MenuItem)menu).Header.ToString();
                String _text;
                int _parentid;
                foreach (XElement item in menuDocument.Elements("menu"))
                {
                    if (null != item.Attribute("text"))
                    {
                        _text = LinqXmlExtension.GetValueText(item.Attribute("text"));
                        _text = Services.Text.GetText(_text);

                        if (_menuText == _text)
                        {
                            if (null != item.Attribute("ParentID"))
                            {
                                _parentid = -1;
                                if (int.TryParse(item.Attribute("ParentID").Value, out _parentid))
                                {
                                    // A missing or non-numeric ParentID keeps the item, and its
                                    // sub-items are checked recursively.
                                    if (parentID != _parentid)
                                    {
                                        menuItems.RemoveAt(i); //移除不是匹配当前菜单 上层菜单
                                        continue;
                                    }
                                }
                            }

                            // Recurses into the sub-items with the matched element and the same
                            // parentID.
                            RebuildWithContextMenuAndXml(((MenuItem)menu).Items, item, parentID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 构建上下文菜单Items
        /// </summary>
        /// <param name="parentXElement">菜单容器</param>
        /// <param name="currentNode">触发右键操作的当前树节点对象</param>
        /// <returns></returns>
        protected virtual Control[] BuildMenuItems(XElement parentXElement, UiTreeDataNode currentNode)
        {
            // Builds one control per menu child of parentXElement and recurses into child
            // elements; returns null if any child at this level has an unrecognised type.
            List<Control> listCtrl = new List<Control>(); ;
            Control _menu = null;
            string _menuText = "";
            // enabled and parentId carry over between iterations but are only read after a
            // successful TryParse has overwritten them.
            bool enabled = false;
            string _icon;
            int parentId = -1;
            string menuName;

            foreach (XElement _document in parentXElement.Elements("menu"))
            {
                // isEnabled="false" drops the element together with its sub-menus; a missing or
                // unparsable value keeps it.
                if (null != _document.Attribute("isEnabled"))
                {
                    if (bool.TryParse(_document.Attribute("isEnabled").Value, out enabled))
                    {
                        if (!enabled)
                        {
                            continue;
                        }
                    }
                }

                // The ParentID filter applies only when a node with a parent is given, so the
                // cached menu from GetMenus() is never filtered by it. Example: ParentID="12" on a
                // node whose parent's ObjectClassId casts to 5 skips the element.
                if (currentNode != null && currentNode.ParentNode != null)
                {
                    if (null != _document.Attribute("ParentID"))
                    {
                        if (int.TryParse(_document.Attribute("ParentID").Value, out parentId))
                        {
                            if ((int)currentNode.ParentNode.ObjectInfo.ObjectClassId != parentId)
                            {
                                continue; //不属于
                            }
                        }
                    }
                }

                #region 菜单类型

                _menu = null;
                _menuText = LinqXmlExtension.GetValueText(_document.Attribute("text"));

                // A missing type attribute throws a NullReferenceException here; DropDownMenu and
                // MenuItem build identical MenuItem controls.
                switch (_document.Attribute("type").Value)
                {
                    case "DropDownMenu": //是否是DropDown菜单
                        {
                            _menu = new MenuItem
                            {
                                Header = Services.Text.GetText(_menuText)
                            };
                        }
                        break;
                    case "MenuItem": //是否是普通菜单
                        {
                            _menu = new MenuItem
                            {
                                Header = Services.Text.GetText(_menuText)
                            };
                        }
                        break;
                    case "Separator": //是否是分隔符菜单
                        {
                            _menu = new Separator();
                        }
                        break;
                    default:
                        {
                            // Returns null for the whole level, so the controls already built in
                            // this call are discarded.
                            return null; //不能识别当前配置的菜单类型
                        }
                }

                #endregion

                #region 菜单名称

                // The name is used below to register the control in m_dicBarItems.
                menuName = LinqXmlExtension.GetValueText(_document.Attribute("name"));
                if (!string.IsNullOrEmpty(menuName))
                {
                    _menu.Name = menuName;
                }
                #endregion

                #region 菜单图表

                if (_document.Attribute("icon") != null)
                {
                    // Icon file names are resolved under UiServices.Path.ContextMenuIconPath; the
                    // icon is skipped when the file is missing, and separators never get one.
                    _icon = Path.Combine(UiServices.Path.ContextMenuIconPath, _document.Attribute("icon").Value);

                    if (File.Exists(_icon) && _menu is MenuItem)
                    {
                        MenuItem tempMenuItem = _menu as MenuItem;
                        Image newImage;
                        // A WPF element can have only one parent, so a cached Image is never
                        // reused directly; each later item gets a new Image that shares the cached
                        // Source.
                        if (m_dicUriImage.TryGetValue(new Uri(_icon), out newImage))
                        {
                            Image image = new Image();
                            image.Source = newImage.Source;
                            tempMenuItem.Icon = image;
                        }
                        else
                        {
                            // The first item for an icon path uses the created Image itself and
                            // caches it for later items.
                            newImage = ImageService.MakeIconByUri(new Uri(_icon), 24);
                            tempMenuItem.Icon = newImage;

                            m_dicUriImage.Add(new Uri(_icon), newImage);
                        }
                    }
                }
                #endregion

                #region 点击事件

                Dictionary<string, string> datas = null;
                string _command;

                if (_document.HasElements)
                {
                    // Created whenever the element has any child element, nested menu elements
                    // included; only data children are read. A data child without a name attribute
                    // throws, and two with the same name make Add throw.
                    datas = new Dictionary<string, string>();
                    foreach (var item in _document.Elements("data"))
                    {
                        _command = item.Value;
                        datas.Add(item.Attribute("name").Value, _command);
                    }
                }

                string invokeMethod = LinqXmlExtension.GetValueText(_document.Attribute("invokeMethod")); //方法名称

                if (_menu is MenuItem)
                {
                    MenuItem tempMenuItem = _menu as MenuItem;
                    if (!string.IsNullOrEmpty(invokeMethod))
                    {
                        // invokeMethod and datas are declared inside the loop, so each item's
                        // lambda captures its own values; items without invokeMethod get no click
                        // handler.
                        tempMenuItem.Click += (sender, e) => ClickHandler(sender as MenuItem, invokeMethod, datas);
                    }
                }

                #endregion

                #region 多点菜过滤条件 MultiLevelEnabled

                if (null != _document.Attribute("MultiLevelEnabled"))
                {
                    string MultiLevelEnabled = LinqXmlExtension.GetValueText(_document.Attribute("MultiLevelEnabled"));

                    // bool.Parse throws a FormatException for anything but true or false, and it
                    // ends up in the calling CreateMenu method's catch.
                    bool multiEnabled = bool.Parse(MultiLevelEnabled);
                    if (!multiEnabled)
                    {
                        // Flagged items are switched on and off later by GetMenus(node) and the
                        // CreateMenu variants.
                        m_listMultiLevelService.Add(_menu);
                    }
                }
                #endregion

                listCtrl.Add(_menu);

                #region 记录当前Menu菜单对象

                if (!string.IsNullOrEmpty(_menu.Name))
                {
                    // The indexer overwrites, so when two items share a name the one built later
                    // is kept.
                    m_dicBarItems[_menu.Name] = _menu;
                }


                #endregion

                #region 生成子菜单

                if (_menu is MenuItem)
                {
                    MenuItem uimenuItem = _menu as MenuItem;
                    if (_document.HasElements)
                    {
                        // Recurses with the same currentNode, so the isEnabled and ParentID
                        // filters apply at every depth; only menu children become sub-items.
                        Control[] objs = BuildMenuItems(_document, currentNode);
                        foreach (Control _oitem in objs)
                        {
                            uimenuItem.Items.Add(_oitem);
                        }
                    }
                }

                #endregion
            }

            return listCtrl.ToArray();
        }

        #endregion



    }
}
