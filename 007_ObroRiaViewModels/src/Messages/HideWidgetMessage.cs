namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the widget window to hide. Carries no data.
    /// </summary>
    public class HideWidgetMessage
    {
    }
}
