/*
 * Builds a tab window's main menu from the first mainMenuType element of its XML description. It
 * picks an assembly, finds a handler type by name, builds the handler with a menu XML path, binds
 * it to the tab window and returns its MainMenuItems. If building the handler fails, the error is
 * reported and an empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Controls;
using WelneTro;
namespace LanraBex.Windows
{
    public class TabWindowMainMenuHandlerCreator
    {
        public static List<Control> CreateMainMenuHandler(ITabWindow tabWindow,XElement tabWindowElement,string tabFormName)
        {
            List<Control> mainMenuItems = new List<Control>();
            XElement mainMenuTypeElement = tabWindowElement.Elements("mainMenuType").FirstOrDefault();
            if (mainMenuTypeElement != null)
            {
                // Both folders are prefixed with the form name; e.g. tabFormName "Orders" gives
                // "OrdersMainMenuHandlerType\" and "OrdersTabMainMenuXml\".
                string mainMenuHandlerDirectory=tabFormName+"MainMenuHandlerType\\";
                string mainMenuXmlDirectory = tabFormName + "TabMainMenuXml\\";
                 
                
                    XElement mainMenuTypeNode = mainMenuTypeElement;
                    Assembly tabAssembly = null;

                    // The Assembly, MenuXml and HandlerType attributes are read through Value
                    // directly, so all three must exist; an empty Assembly falls back to the tab
                    // window's own assembly.
                    string assemblyFilePath = mainMenuTypeNode.Attribute("Assembly").Value;
                    if (!string.IsNullOrEmpty(assemblyFilePath))
                    {
                        tabAssembly = Assembly.LoadFrom(Path.Combine(mainMenuHandlerDirectory, assemblyFilePath));
                    }
                    else
                    {
                        tabAssembly = tabWindow.GetType().Assembly;
                    }

                    string tabMainMenuFilePath = mainMenuTypeNode.Attribute("MenuXml").Value;
                    // An empty MenuXml is passed to the handler unchanged rather than as a bare
                    // folder path.
                    if (!string.IsNullOrEmpty(tabMainMenuFilePath))
                    {
                        tabMainMenuFilePath = mainMenuXmlDirectory + tabMainMenuFilePath;
                    }

                    Type tabType = tabAssembly.GetType(mainMenuTypeNode.Attribute("HandlerType").Value);
                    BaseTabMainMenuHandler tabMainMenuHandler = null;

                    try
                    {     
                        // The handler needs a constructor taking the menu path string; a null
                        // handler type, a missing constructor or a failed cast all land in the
                        // catch.
                        tabMainMenuHandler = (BaseTabMainMenuHandler)Activator.CreateInstance(tabType, tabMainMenuFilePath);
                    }
                    catch
                    {
                        WelneTro.TestHelper.OutputErrorMsg(string.Format("加载菜单{0} 失败: ", tabMainMenuFilePath), true);
                    }
                    if (tabMainMenuHandler != null)
                    {                        
                        // TabWindow is assigned only after construction, so the handler's
                        // constructor cannot rely on it.
                        tabMainMenuHandler.TabWindow = tabWindow;
                        mainMenuItems = tabMainMenuHandler.MainMenuItems;
                    }        
            }

            return mainMenuItems;
        }        
    }
}
