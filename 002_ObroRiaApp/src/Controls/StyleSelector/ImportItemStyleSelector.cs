/*
 * Picks an item container style for import rows: note items get the disabled grid style and every
 * other import item gets the normal one. Other items, or containers that are not a
 * FrameworkElement, get null, which leaves WPF's default style.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models.Import;

namespace ObroRia.App.Controls.StyleSelector
{
    public class ImportItemStyleSelector : System.Windows.Controls.StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                switch (item)
                {
                    case ImportItem importItem:
                    {
                        switch (importItem)
                        {
                            case ImportNoteItem _:
                                // FindResource searches upward from the container and throws if
                                // the key is not found.
                                return element.FindResource("GridContainerDisabled") as Style;
                            default:
                                return element.FindResource("GridContainer") as Style;
                        }
                    }
                }
            }

            return null;
        }
    }
}
