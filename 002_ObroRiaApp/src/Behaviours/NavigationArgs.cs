/*
 * Immutable pair of an animation type and a navigation direction, both fixed at construction and
 * only readable afterwards.
 */
using System.Windows;

namespace ObroRia.App.Behaviours
{
    public class NavigationArgs
    {
        public AnimationType AnimationType { get; }

        public NavigationDirection Direction { get; }

        public NavigationArgs(AnimationType animationType, NavigationDirection direction)
        {
            AnimationType = animationType;
            Direction = direction;
        }
    }
}
