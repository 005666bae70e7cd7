/*
 * Attached property that tags any UIElement with an optional sort direction. The nullable type
 * lets null, which is also the default, mean that no direction is set. Nothing here reacts to
 * changes, so readers must query the value themselves.
 */
using System.Windows;
using ObroRia.Models.Client;

namespace ObroRia.App.Controls.AttachedProperties
{
    public static class HeaderListDirection
    {
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.RegisterAttached(
            "Direction",
            typeof(ListSortDirection?),
            typeof(HeaderListDirection),
            new PropertyMetadata(null));

        public static void SetDirection(UIElement element, ListSortDirection? value)
        {
            element.SetValue(DirectionProperty, value);
        }

        public static ListSortDirection? GetDirection(UIElement element)
        {
            return (ListSortDirection?)element.GetValue(DirectionProperty);
        }
    }
}
