namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the page on show to focus its main input. Carries no data.
    /// </summary>
    public class FocusPrimaryElementMessage
    {
    }
}
