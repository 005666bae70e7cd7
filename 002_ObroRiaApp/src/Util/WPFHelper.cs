/*
 * Extension methods that search the WPF visual tree through VisualTreeHelper. Two recursive
 * depth-first searches go downward, by element name or by exact type. One walk goes upward to the
 * nearest ancestor of an exact type.
 */
using System.Windows;
using System.Windows.Media;

namespace ObroRia.App.Util
{
    public static class WPFHelper
    {
        public static FrameworkElement GetDescendentFromName(this DependencyObject parent, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count < 1)
            {
                return null;
            }

            for (int i = 0; i < count; i++)
            {
                // A child that is not a FrameworkElement is skipped together with its whole
                // subtree. Each child is tested before its own descendants, so the first pre-order
                // match is returned.
                if (VisualTreeHelper.GetChild(parent, i) is FrameworkElement frameworkElement)
                {
                    if (frameworkElement.Name == name)
                    {
                        return frameworkElement;
                    }
                    FrameworkElement found = GetDescendentFromName(frameworkElement, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        public static T GetChildFromType<T>(this DependencyObject element) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(element);

            if (count <= 0) return default(T);

            for (var i = 0; i < count; i++)
            {
                var visual = VisualTreeHelper.GetChild(element, i);

                // Only the exact runtime type matches. A subclass of T is not returned, but its
                // children are still searched.
                if (visual.GetType() == typeof(T))
                {
                    return visual as T;
                }

                T child = GetChildFromType<T>(visual);
                if (child != null) return child;
            }

            return default(T);
        }

        public static T GetParentFromType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);

            // Returns null once the root has been passed. As in the downward search, a subclass of
            // T does not match.
            if (parent == null || parent.GetType() == typeof(T))
            {
                return parent as T;
            }

            return GetParentFromType<T>(parent);
        }
    }
}
