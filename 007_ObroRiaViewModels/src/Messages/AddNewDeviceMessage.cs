namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the add-new-device window. Carries no data.
    /// </summary>
    public class AddNewDeviceMessage
    {
    }
}
