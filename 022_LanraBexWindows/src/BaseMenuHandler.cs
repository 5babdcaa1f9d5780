/*
 * Base for context-menu builders: the default CreateMenu returns null, so subclasses override it
 * to supply a menu.
 */
using LanraBex.Entity;
using LanraBex.Message;
using System.Windows.Controls;

namespace LanraBex.Windows
{
    public class BaseMenuHandler
    {
        public BaseMenuHandler()
        {
            
        }

        public virtual ContextMenu CreateMenu(object obj)
        {
            return null;
        }

    }
}
