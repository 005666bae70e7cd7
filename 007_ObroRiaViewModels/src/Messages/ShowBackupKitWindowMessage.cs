namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the backup kit window. Carries no data.
    /// </summary>
    public class ShowBackupKitWindowMessage
    {
    }
}
