/*
 * Chooses the icon template for an import row from its ImportError flag: the info icon when false
 * and the warning icon when true. Anything that is not an ImportItem, or a container that is not a
 * FrameworkElement, gets null and no template.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models.Import;

namespace ObroRia.App.Controls.TemplateSelector
{
    public class ImportItemIconTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                switch (item)
                {
                    case ImportItem importItem:
                        if (!importItem.ImportError)
                        {
                            return element.FindResource("ImportInfoIcon") as DataTemplate;
                        }

                        return element.FindResource("ImportWarningIcon") as DataTemplate;
                }
            }

            return null;
        }
    }
}
