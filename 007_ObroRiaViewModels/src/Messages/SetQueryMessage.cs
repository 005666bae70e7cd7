namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Gives the extension the vault item query of the current page.
    /// </summary>
    public class SetQueryMessage
    {
        public string Query { get; }

        public SetQueryMessage(string query)
        {
            Query = query;
        }
    }
}
