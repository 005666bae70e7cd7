namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the menu to select the all-items entry. Carries no data.
    /// </summary>
    public class ShowAllVaultItemsMessage
    {
    }
}
