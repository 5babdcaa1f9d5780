/*
 * Picks a cell template from the resources of an enclosing ListBoxWithCheckBox:
 * checkBoxCellTemplate when that list box allows multiple checks, and radioButtonCellTemplate
 * otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanraBex.Windows
{
    public class OptionSelectorStyleSelector : DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        {                  
            DataTemplate selectedTemplate = null;
            if (item != null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(container);
                // The walk tests from the container's grandparent upward and goes on to the root,
                // so with nested list boxes the outermost one's template wins; null is returned
                // when none is found or when the item is null.
                while (parent != null)
                {
                    parent = VisualTreeHelper.GetParent(parent);
                    if (parent is ListBoxWithCheckBox)
                    {
                        ListBoxWithCheckBox listBox = parent as ListBoxWithCheckBox;
                        if (listBox != null)
                        {
                            if(listBox.IsMultiChecked)
                                selectedTemplate = listBox.Resources["checkBoxCellTemplate"] as DataTemplate;
                            else
                                selectedTemplate = listBox.Resources["radioButtonCellTemplate"] as DataTemplate;
                        }
                    }
                }
            }
            return selectedTemplate;
        }
    }
}
