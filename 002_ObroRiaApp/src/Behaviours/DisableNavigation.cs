/*
 * Lets a Frame drop its navigation history. Setting the attached Disable value subscribes the
 * frame to Navigated, and after each navigation the newest back-stack entry is removed, so back
 * navigation finds nothing to return to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ObroRia.App.Behaviours
{
    public static class DisableNavigation
    {
        public static readonly DependencyProperty DisableProperty = 
            DependencyProperty.RegisterAttached(
                "Disable", 
                typeof(bool), 
                typeof(DisableNavigation), 
                new PropertyMetadata(false, DisableChanged)
        );

        public static bool GetDisable(DependencyObject o)
        {
            return (bool) o.GetValue(DisableProperty);
        }

        public static void SetDisable(DependencyObject o, bool value)
        {
            o.SetValue(DisableProperty, value);
        }

        public static void DisableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything other than a Frame.
            Frame frame = (Frame) sender;

            frame.Navigated += Frame_Navigated;
        }

        public static void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            NavigationService service = ((Frame) sender).NavigationService;

            service.RemoveBackEntry();
        }
    }
}
