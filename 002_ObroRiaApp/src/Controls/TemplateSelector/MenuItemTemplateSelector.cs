/*
 * Selects menu templates by item type, testing BadgeMenuItem before the plain MenuItem so that a
 * badge item which also matches the second test still gets the badge template. Other items fall
 * through to the base selector, which returns null.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Controls.TemplateSelector
{
    public class MenuItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                if (item is BadgeMenuItem)
                {
                    return element.FindResource("BadgeMenuItemTemplate") as DataTemplate;
                }

                if (item is ObroRia.Models.MenuItem)
                {
                    return element.FindResource("MenuItemTemplate") as DataTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
