/*
 * Holds the application's shared routed commands as static singletons. A RoutedCommand carries no
 * logic of its own. Invoking one routes up the element tree until a CommandBinding for that same
 * instance handles it, so XAML and code must reference these exact fields for their bindings to
 * match.
 */
using System.Windows.Input;

namespace ObroRia.App.Commands
{
    public static class Commands
    {
        public static readonly RoutedCommand ShowDetailCommand = new RoutedCommand();
        public static readonly RoutedCommand MenuItemSelectedCommand = new RoutedCommand();
        public static readonly RoutedCommand LockVaultCommand = new RoutedCommand();
        public static readonly RoutedCommand ShowSettingsPageCommand = new RoutedCommand();
        public static readonly RoutedCommand CheckForUpdatesCommand = new RoutedCommand();
        public static readonly RoutedCommand ShowPasswordGeneratorCommand = new RoutedCommand();
        public static readonly RoutedCommand ShowAchievementsPageCommand = new RoutedCommand();
        public static readonly RoutedCommand HideOverlayPageCommand = new RoutedCommand();
        public static readonly RoutedCommand UnlockAchievementCommand = new RoutedCommand();
        public static readonly RoutedCommand FillPasswordCommand = new RoutedCommand();
        public static readonly RoutedCommand PopupCallbackCommand = new RoutedCommand();
        public static readonly RoutedCommand SendFeedbackCommand = new RoutedCommand();
    }
}
