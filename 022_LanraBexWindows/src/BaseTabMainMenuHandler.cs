/*
 * Builds a WPF menu tree from an XML file of nested menu elements and routes each item's click to
 * a method found by name on this handler or a subclass. The constructor loads the file once
 * through CreateMenu, which hands the document root to BuildMenuItems. BuildMenuItems dispatches
 * each node by its type attribute and recurses through CreateDropdownMenu, passing a nesting level
 * that decides whether an item is drawn as an Office2007MenuItem or a plain MenuItem.
 * CreateMenuItem attaches click handlers that call RoutedEventHandler, which resolves the named
 * method by reflection, caches it, and fills its arguments from the sender, the event arguments
 * and the item's data pairs. Checkable items also run ItemCheckedChanged, which walks the stored
 * tree from MainMenuItems so that only the clicked item stays checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using WelneTro.Common;
using WelneTro.Utility.MultiLanguage;
using System.Windows.Media.Imaging;
using WelneTro.Services;
using System.Reflection;

namespace LanraBex.Windows
{
    /// <summary>
    /// 選單處理物件
    /// </summary>
    public class BaseTabMainMenuHandler
    {
        /// <summary>
        /// Tab頁面的主選單容器
        /// </summary>
        private List<System.Windows.Controls.Control> m_tabMenus;
        /// <summary>
        /// Tab窗體對象
        /// </summary>
        public ITabWindow TabWindow { get; set; }

        /// <summary>
        /// 建立選單處理物件
        /// </summary>
        /// <param name="mainMenuFileName">選單設定檔路徑</param>
        public BaseTabMainMenuHandler(string mainMenuFileName)
        {
            // CreateMenu is virtual and runs from this constructor, so an override executes before
            // any derived class constructor body and cannot rely on fields that body sets.
            CreateMenu(mainMenuFileName);
        }
        /// <summary>
        /// 緩存反射用的方法
        /// </summary>
        private Dictionary<string, MethodInfo> _dicMethods;
        /// <summary>
        /// 點擊事件
        /// </summary>
        /// <param name="sender">物件</param>
        /// <param name="invokeMethod">點擊事件呼叫方法</param>
        /// <param name="datas">參數[KEY-VALUE]</param>
        protected virtual void RoutedEventHandler(object sender, EventArgs e, string invokeMethod, Dictionary<string, string> datas)
        {
            // The cache is created on the first click, so it stays null for a menu that is never
            // used.
            if (_dicMethods == null)
            {
                _dicMethods = new Dictionary<string, MethodInfo>();
            }
            
            MethodInfo method;
            // The cache key is the method name only, so the overload found for the first click's
            // sender and event types is reused for every later click with that name.
            if (!_dicMethods.TryGetValue(invokeMethod, out method))
            {
                //查找方法
                method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                    null, new Type[] { sender.GetType(), e.GetType(), typeof(Dictionary<string, string>) }, null);
                // Signatures are tried in a fixed order, from (sender, event, data) down to fewer
                // parameters, and the first match wins; a method with both a three-parameter and a
                // parameterless overload always gets the three-parameter one.
                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null, new Type[] { sender.GetType(), e.GetType() }, null);

                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null, Type.EmptyTypes, null);

                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null, new Type[] { sender.GetType(), typeof(Dictionary<string, string>) }, null);

                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null, new Type[] { typeof(Dictionary<string, string>) }, null);

                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null, new Type[] { sender.GetType() }, null);
                if (method == null)
                    method = this.GetType().GetMethod(invokeMethod, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                       null, Type.EmptyTypes, null);

                // A name that matches no signature is cached as null, so later clicks skip the
                // lookup and do nothing.
                _dicMethods.Add(invokeMethod, method);
            }


            List<Object> parameterValues = new List<object>();
            // With no method found there are no parameters to fill, and the invoke below is
            // skipped.
            var parameterInfos = method != null ? method.GetParameters() : new ParameterInfo[0];
            // Arguments are matched by parameter type, not by position in the XML. A parameter
            // takes the sender only in the first position, and otherwise takes the event
            // argument when its type accepts it, so object, Control and EventArgs all work.
            foreach (ParameterInfo info in parameterInfos)
            {
                // For a method (object sender, RoutedEventArgs e, Dictionary<string, string>
                // datas), position 0 takes the sender, position 1 takes e, and position 2 accepts
                // neither and takes the data dictionary; for a method taking only the dictionary,
                // position 0 rejects both sender and e and so gets the dictionary.
                if (info.Position == 0 && info.ParameterType.IsInstanceOfType(sender))
                {
                    parameterValues.Add(sender);
                }
                else if (info.ParameterType.IsInstanceOfType(e))
                {
                    parameterValues.Add(e);
                }
                else
                {
                    parameterValues.Add(datas);
                    // The dictionary is placed at most once and ends the matching; it is null when
                    // the menu node had no child elements.
                    break;
                }
            }

            //方法不为空，则运行
            if (method != null)
            {
                // A parameterless method is invoked with a null argument array.
                if (parameterValues.Count > 0)
                    method.Invoke(this, parameterValues.ToArray());
                else
                    method.Invoke(this, null);
            }
        }

        /// <summary>
        ///  解析顯示選單，創建到對象容器中
        /// </summary>
        /// <param name="showObjectTypeXmlFile">選單設定檔路徑</param>
        protected virtual void CreateMenu(string showObjectTypeXmlFile)
        {
            // The menu is built only once per handler; a later call with another file keeps the
            // existing list.
            if (m_tabMenus == null)
            {
                List<System.Windows.Controls.Control> Menus = null;

                XDocument doc = XDocument.Load(showObjectTypeXmlFile);
                // Building starts at level 0, so top-level drop-downs and items get the Office
                // 2007 style.
                Menus = BuildMenuItems(doc.Root, 0);

                //添加顯示項目菜單
                m_tabMenus = Menus;
            }
            //為空則創建菜單容器
            if (m_tabMenus == null)
            {
                // BuildMenuItems returns null when a root node has an unknown type, so this
                // fallback leaves MainMenuItems as an empty list rather than null.
                m_tabMenus = new List<Control>();
            }
        }

        /// <summary>
        /// Tab頁面的菜單項目容器
        /// </summary>
        public List<System.Windows.Controls.Control> MainMenuItems
        {
            // Returns the stored list itself, which ItemCheckedChanged passes to
            // ChangeItemCheckable as the root of its walk.
            get { return m_tabMenus; }
        }

        /// <summary>
        /// 解析Menu菜單
        /// </summary>
        /// <param name="parentXElement">容器標簽節點</param>
        /// <param name="level">菜單層級</param>
        /// <returns>所創建出來的MenuItem對象</returns>
        protected virtual List<System.Windows.Controls.Control> BuildMenuItems(XElement parentXElement, int level)
        {
            List<System.Windows.Controls.Control> items = new List<System.Windows.Controls.Control>();
            System.Windows.Controls.Control item;
            //MenuItem菜單解析
            foreach (XElement menuNode in parentXElement.Elements("menu"))
            {
                // Only child elements named menu are read here; data elements inside a node are
                // handled by CreateMenuItem.
                item = null;
                string type = "";
                type = menuNode.Attribute("type").Value;
                switch (type)
                {
                    case "DropDownMenu":
                        item = CreateDropdownMenu(menuNode, level);
                        break;
                    case "MenuItem":
                        // Levels 0 and 1 give styled items, level 2 and deeper plain ones: a root
                        // drop-down (level 0) builds its children at level 1, where a MenuItem
                        // still becomes an Office2007MenuItem, while a drop-down at level 1 builds
                        // its children at level 2, where they become plain MenuItems.
                        if (level > 1)
                        {
                            item = CreateMenuItem(menuNode, true);
                        }
                        else
                        {
                            item = CreateMenuItem(menuNode, false);
                        }
                        break;
                    case "Separator":
                        item = CreateSeparator(menuNode);
                        break;
                    default:
                        // An unknown type abandons the whole level and returns null instead of a
                        // partial list, discarding the items already built at this level.
                        return null;
                }
               
                // Separators and menu items both go in as Control, so callers must test the type
                // before treating an entry as a MenuItem.
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// 創建下拉菜單項
        /// </summary>
        /// <param name="menuNode">下拉選單的根節點標籤</param>
        /// <returns></returns>
        private MenuItem CreateDropdownMenu(XElement menuNode, int level)
        {
            MenuItem item;
            // Drop-downs at level 0 or 1 use the styled item, which also carries the description
            // texts set below; deeper ones are plain.
            if (level <= 1)
                item = new Windows.Controls.Office2007MenuItem();
            else
                item = new MenuItem();

            XAttribute xattribute = null;
            string caption = "";
            string description = "";
            string childDescription = "";
            string imagePath = "";
            string label = "";
            // Text attributes are looked up through MultiLanguageHelper with the attribute value
            // as the key; the image path is kept as given, and a missing attribute leaves its
            // empty default.
            xattribute = menuNode.Attribute("caption");
            if (xattribute != null)
            {
                caption = MultiLanguageHelper.GetMultiLanguage(xattribute.Value);
            }
            xattribute = menuNode.Attribute("description");
            if (xattribute != null)
            {
                description = MultiLanguageHelper.GetMultiLanguage(xattribute.Value);
            }
            xattribute = menuNode.Attribute("childDescription");
            if (xattribute != null)
            {
                childDescription = MultiLanguageHelper.GetMultiLanguage(xattribute.Value);
            }
            xattribute = menuNode.Attribute("imagePath");
            if (xattribute != null)
            {
                imagePath = xattribute.Value;
            }
            xattribute = menuNode.Attribute("label");
            if (xattribute != null)
            {
                label = MultiLanguageHelper.GetMultiLanguage(xattribute.Value);
            }

            TextBlock textBlock = new TextBlock();
            textBlock.Text = caption;
            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The tooltip repeats the caption, so text cut off by the ellipsis trimming can still
            // be read on hover.
            textBlock.ToolTip = caption;
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            item.Header = textBlock;

            // A missing or blank image path falls back to the default main-menu icon, so GetImage
            // always receives a non-empty relative path.
            if (imagePath.Trim() == "")
                imagePath = "Images\\MainMenu\\OperatSetting.png";

            item.Icon = GetImage(imagePath);
            if (item is Windows.Controls.Office2007MenuItem)
            {
                ((Windows.Controls.Office2007MenuItem)item).Description = description;
                ((Windows.Controls.Office2007MenuItem)item).ChildDescription = childDescription;
            }

            // The name is applied only when present and non-empty; otherwise the item keeps its
            // default Name.
            string menuItemName = LinqXmlExtension.GetValueText(menuNode.Attribute("name"));
            if (!string.IsNullOrEmpty(menuItemName))
            {
                item.Name = menuItemName;
            }

            // HasElements is also true when the node holds only non-menu elements; BuildMenuItems
            // then returns an empty list and nothing is added.
            if (menuNode.HasElements)
            {
                // Incrementing here makes the children one level deeper than this drop-down, which
                // drives the style choice in BuildMenuItems and above.
                level++;
                List<System.Windows.Controls.Control> subItems = BuildMenuItems(menuNode, level);
                foreach (Control subItem in subItems)
                {
                    item.Items.Add(subItem);
                }
            }
            return item;
        }

        /// <summary>
        /// Item選單
        /// </summary>
        /// <param name="menuNode">Item選單的根節點標籤</param>
        /// <returns></returns>
        private MenuItem CreateMenuItem(XElement menuNode,bool IsChildNode)
        {
            MenuItem item;
            #region 讀取xml文件配置信息
            XAttribute xattribute;
            xattribute = null;
            // The mere presence of isCheckable, even with the value false, selects CheckedMenuItem
            // ahead of the level-based choice between styled and plain.
            xattribute = menuNode.Attribute("isCheckable");
            if (xattribute != null)
            {
                item = new Windows.Controls.CheckedMenuItem();
            }
            else if(IsChildNode == false)
            {
                item = new Windows.Controls.Office2007MenuItem();
            }
            else
            {
                item = new MenuItem();
            }
            string caption = "";
            string description = "";
            string imagePath = "";
            bool isCheckable = false;
            xattribute = menuNode.Attribute("caption");
            if (xattribute != null)
            {
                caption = MultiLanguageHelper.GetMultiLanguage(xattribute.Value);
            }
            xattribute = menuNode.Attribute("description");
            if (xattribute != null)
            {
                description = MultiLanguageHelper.GetMultiLanguage(xattribute.Value);
            }
            xattribute = menuNode.Attribute("imagePath");
            if (xattribute != null)
            {
                imagePath = xattribute.Value;
            }

            xattribute = menuNode.Attribute("isCheckable");
            if (xattribute != null)
            {
                // bool.Parse accepts only true or false, in any letter case; any other text throws
                // a FormatException and stops building the menu.
                isCheckable = bool.Parse(xattribute.Value);
                item.IsCheckable = isCheckable;

                bool isChecked = false;

                xattribute = menuNode.Attribute("isChecked");
                if (xattribute != null)
                {
                    isChecked = bool.Parse(xattribute.Value);
                }
                // IsChecked defaults to false when isChecked is absent, and is set only on items
                // that declare isCheckable.
                item.IsChecked = isChecked;
            }
         

            TextBlock textBlock = new TextBlock();
            textBlock.Text = caption;
            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBlock.ToolTip = caption;
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            item.Header = textBlock;

            if (imagePath.Trim() == "")
                imagePath = "Images\\MainMenu\\OperatSetting.png";

            item.Icon = GetImage(imagePath);
            // Only styled items show the description; plain child items drop it.
            if (item is Windows.Controls.Office2007MenuItem)
            {
                ((Windows.Controls.Office2007MenuItem)item).Description = description;
            }

            string menuItemName = LinqXmlExtension.GetValueText(menuNode.Attribute("name"));
            if (!string.IsNullOrEmpty(menuItemName))
            {
                item.Name = menuItemName;
            }
            #endregion

            Dictionary<string, string> datas = null;
            //节点存在子节点
            if (menuNode.HasElements)
            {
                //解析命令
                datas = new Dictionary<string, string>();
                // Only data children are read, keyed by their name attribute; for a repeated name
                // the first value is kept.
                foreach (XElement dataElement in menuNode.Elements("data"))
                {
                    var dataText = dataElement.Value;

                    if (!datas.ContainsKey(dataElement.Attribute("name").Value))
                    {
                        datas.Add(dataElement.Attribute("name").Value, dataText);
                    }
                }
            }

            string invokeMethod = LinqXmlExtension.GetValueText(menuNode.Attribute("click"));
            //添加点击事件，空方法为分类
            if (!string.IsNullOrEmpty(invokeMethod))
            {
                // The closure captures invokeMethod and datas, so every click passes the same
                // dictionary instance to the handler method.
                item.Click += (sender, e) =>
                {
                    RoutedEventHandler(sender, e, invokeMethod, datas);
                };
            }

            #region 讀取xml文件配置信息
            // This handler is added after the click handler above, so the named method runs before
            // ItemCheckedChanged updates the checked states.
            xattribute = menuNode.Attribute("isCheckable");
            if (xattribute != null)
            {
                isCheckable = bool.Parse(xattribute.Value);

                // With isCheckable set to false the item is still a CheckedMenuItem but gets no
                // group handling.
                if (isCheckable)
                {
                    item.Click += (sender, e) =>
                    {
                        ItemCheckedChanged(sender, e);
                    };
                }
            }
            #endregion

            return item;
        }

        /// <summary>
        /// 選項被選取,更改選單狀態事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void ItemCheckedChanged(object sender, RoutedEventArgs e)
        {
            MenuItem curretnMenuItem = sender as MenuItem;
            if (curretnMenuItem != null)
            {
                // Forcing true means clicking an already checked item keeps it checked, giving
                // radio-like behaviour rather than a toggle.
                curretnMenuItem.IsChecked = true;

                //更改其它選單狀態為 非選擇  
                ChangeItemCheckable(this.MainMenuItems, curretnMenuItem);
            }
        }

        /// <summary>
        /// 遞回查找子菜單，并修改菜單的Check狀態
        /// </summary>
        /// <param name="rootMenu"></param>
        /// <param name="currentMenuItem"></param>
        public void ChangeItemCheckable(List<System.Windows.Controls.Control> rootMenu, MenuItem currentMenuItem)
        {
            List<System.Windows.Controls.Control> subMenus = null;

            // The walk covers the whole tree from the roots, so one checked item is kept across
            // the entire menu, not one per sub-menu.
            foreach (var item in rootMenu)
            {
                // Separators are not MenuItems and are skipped.
                MenuItem menu = item as MenuItem;
                if (menu != null)
                {
                    // Every other MenuItem is cleared, whether or not it is checkable.
                    if (menu != currentMenuItem)
                        menu.IsChecked = false;

                    // Children are copied into a new List<Control> because the recursive call
                    // takes that type rather than the ItemCollection.
                    subMenus = new List<Control>();
                    foreach (Control subMenu in menu.Items)
                    {
                        subMenus.Add(subMenu);
                    }

                    if (subMenus != null && subMenus.Count > 0)
                    {
                        ChangeItemCheckable(subMenus, currentMenuItem);
                    }

                }
            }
        }


        /// <summary>
        /// 創建分隔線選單
        /// </summary>
        /// <param name="menuNode">根節點標籤</param>
        /// <returns></returns>
        private Separator CreateSeparator(XElement menuNode)
        {
            // The node's attributes are not read; each call returns a fresh default Separator.
            Separator item = new Separator();
            return item;
        }

        /// <summary>
        /// 設置菜單的圖片
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private BitmapImage GetImageSource(string imagePath)
        {
            BitmapImage img = null;
            // Only an exactly empty string yields a null image; callers replace blank paths with
            // the default icon, so they do not reach this case.
            if (imagePath != "")
            {
                img = new BitmapImage();
                // BeginInit and EndInit bracket the property setting, so the bitmap loads once
                // with UriSource already in place.
                img.BeginInit();
                // Path.Combine places the relative path under the application path; a rooted
                // imagePath replaces the application path entirely.
                img.UriSource = new Uri(System.IO.Path.Combine(UiServices.Path.AppPath, imagePath));
                img.EndInit();
            }
            return img;
        }
        private System.Windows.Controls.Image GetImage(String imagePath)
        {
            Image image = new Image();
            System.Windows.Media.Imaging.BitmapImage sourceImg = null;
            sourceImg = GetImageSource(imagePath);

            image.Source = sourceImg;
            // Uniform stretch scales the icon to the available space while keeping its aspect
            // ratio.
            image.Stretch = System.Windows.Media.Stretch.Uniform;


            return image;
        }
    }
}
