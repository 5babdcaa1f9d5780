/*
 * Builds, from a tab window's XML configuration, a map from UI class IDs to popup menu handler
 * objects. Each showObjectType entry names an assembly and a type. The type is loaded by
 * reflection and instantiated. It is then given its menu XML path and optional sub-class enable
 * and disable ID sets, registered under its ClassID, and initialized with the tab window's tree
 * view and the map itself. Entries whose assembly or type cannot be loaded are reported through
 * TestHelper and skipped, so the returned map can be partial or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using WelneTro;
using WelneTro.UiObject;
namespace LanraBex.Windows
{
    /// <summary>
    /// 标签窗口弹出菜单处理类的创建器
    /// </summary>
    public class TabWindowPopupMenuHandlerCreator
    {
        /// <summary>
        /// 根据传入的标签窗口控件和标签窗口配置指定的弹出菜单处理器，创建各个对象类型可使用的弹出菜单处理实现类
        /// </summary>
        /// <param name="tabWindow">应用程序的标签窗口控件</param>
        /// <param name="tabWindowElement">标签窗口控件对应的配置元素</param>
        /// <param name="tabFormName">标签窗口控件所依附的标签页显示窗体的名称</param>
        public static Dictionary<UiClassID, IShowObjectType> CreatePopupMenuHandler(BaseTreeViewTabWindow tabWindow, XElement tabWindowElement, string tabFormName)
        {
            // This map is passed to each handler's Initialize while it is still being filled, so a
            // handler sees only the entries registered up to and including itself.
            Dictionary<UiClassID, IShowObjectType> ret = new Dictionary<UiClassID, IShowObjectType>();
            HashSet<UiClassID> enableSubIDSet, disableSubIDSet;
            // Only the first showObjectTypes child is read. If there is none, the empty map is
            // returned.
            XElement xShowObjs = tabWindowElement.Elements("showObjectTypes").FirstOrDefault();

            if (xShowObjs != null)
            {
                IEnumerable<XElement> xShowObjItems = xShowObjs.Elements("showObjectType");
                // The prefixes are built by plain concatenation, not Path.Combine, so no separator
                // is inserted after tabFormName. For example, with tabFormName "Main\" the
                // assembly folder becomes "Main\showObjectTypes\".
                string basePath = tabFormName + ("showObjectTypes\\");
                string showObjXmlBasePath = tabFormName + ("showObjectTypeMenuXmls\\");

                IShowObjectType showObj = null;
                string menuXml = "";

                int classID;
                UiClassID curClassID;
                bool applyToSubs;

                foreach (XElement xso in xShowObjItems)//每个item节点对应一个实现类
                {
                    applyToSubs = false;
                    Assembly asb = null;//先读items项中的引用dll
                    string assembly = xso.Attribute("Assembly").Value;
                    try
                    {
                        // An empty Assembly attribute means the handler type is looked up in the
                        // assembly of the concrete tab window class.
                        if (!string.IsNullOrEmpty(assembly))
                        {
                            asb = Assembly.LoadFrom(Path.Combine(basePath, assembly));
                        }
                        else
                        {
                            asb = tabWindow.GetType().Assembly;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load failure is reported and leaves asb null, so this entry is skipped
                        // and the remaining entries are still processed.
                        TestHelper.OutputErrorMsg(string.Format("加载程序集{0} 失败: ", assembly) + ex.Message, true);
                    }

                    if (asb != null)//再读实现类
                    {
                        string typeName = xso.Attribute("ShowObjectType").Value;
                        // GetType needs the namespace-qualified type name and returns null when
                        // the type is absent, which leads to the error branch below.
                        Type type = asb.GetType(typeName);
                        if (type != null)
                        {
                            // The type needs a public parameterless constructor and must implement
                            // IShowObjectType, otherwise this call throws, and the exception is
                            // not caught here.
                            showObj = (IShowObjectType)Activator.CreateInstance(type);

                            // Fresh sets are attached before they are filled. The handler holds
                            // these same instances, so IDs added below are visible to it.
                            enableSubIDSet = new HashSet<UiClassID>();
                            disableSubIDSet = new HashSet<UiClassID>();
                            showObj.EnableSubClassIDSet = enableSubIDSet;
                            showObj.DisableSubClassIDSet = disableSubIDSet;

                            menuXml = xso.Attribute("MenuXml").Value;//显示菜单XML
                            // An empty MenuXml stays empty rather than becoming the bare folder
                            // prefix.
                            if (!string.IsNullOrEmpty(menuXml))
                            {
                                menuXml = showObjXmlBasePath + menuXml;
                            }

                            // If ClassID is not an integer, the handler is neither registered nor
                            // initialized. A ClassID already present in the map makes Add throw
                            // ArgumentException.
                            if (int.TryParse(xso.Attribute("ClassID").Value, out classID))
                            {
                                curClassID = (UiClassID)classID;
                                ret.Add(curClassID, showObj);
                                // Any nonzero integer enables sub-class handling, so "1" or "-1"
                                // give true, while "0", a non-number or a missing attribute leave
                                // it false. classID is reused here as scratch.
                                if (xso.Attribute("ApplyToSubs") != null && int.TryParse(xso.Attribute("ApplyToSubs").Value, out classID))
                                {
                                    applyToSubs = (classID != 0);
                                }
                                showObj.IsApplyToSubs = applyToSubs;//是否将当前菜单项处理应用于该类型的所有子类

                                // The EnableClass and DisableClass lists are read only when
                                // sub-class handling is on. Otherwise both sets stay empty.
                                if (showObj.IsApplyToSubs)
                                {
                                    Type t_indv_class = typeof(UiClassID);
                                    XElement xSettingItems = xso.Element("EnableClass");
                                    if (xSettingItems != null)
                                    {
                                        // Blank ID elements are dropped, non-numeric ones are
                                        // skipped, and numbers that are not defined in UiClassID
                                        // are rejected by Enum.IsDefined. A repeated ID is stored
                                        // once.
                                        IEnumerable<XElement> e1 = xSettingItems.Elements("ID").Where(xID => !string.IsNullOrEmpty(xID.Value));
                                        foreach (XElement tmp in e1)
                                        {
                                            if (int.TryParse(tmp.Value, out classID))
                                            {
                                                curClassID = (UiClassID)classID;
                                                if (Enum.IsDefined(t_indv_class, curClassID))
                                                {
                                                    if (!enableSubIDSet.Contains(curClassID))
                                                    {
                                                        enableSubIDSet.Add(curClassID);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    xSettingItems = xso.Element("DisableClass");
                                    if (xSettingItems != null)
                                    {
                                        // This applies the same filtering as the enable list, but
                                        // fills the disable set.
                                        IEnumerable<XElement> e1 = xSettingItems.Elements("ID").Where(xID => !string.IsNullOrEmpty(xID.Value));
                                        foreach (XElement tmp in e1)
                                        {
                                            if (int.TryParse(tmp.Value, out classID))
                                            {
                                                curClassID = (UiClassID)classID;
                                                if (Enum.IsDefined(t_indv_class, curClassID))
                                                {
                                                    if (!disableSubIDSet.Contains(curClassID))
                                                    {
                                                        disableSubIDSet.Add(curClassID);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Initialize runs after registration, so the map passed in already
                                // contains this handler under its ClassID.
                                showObj.Initialize(tabWindow.TreeView, menuXml, tabWindow, ret);
                            }
                        }
                        else
                        {
                            // A type that cannot be found is only reported, and no entry is added
                            // for it.
                            TestHelper.OutputErrorMsg(string.Format("加载菜单项 {0} 失败: ", typeName), true);
                        }
                    }
                }
            }
            // The map holds one handler for each entry whose assembly, type and ClassID were all
            // resolved.
            return ret;
        }
    }
}
