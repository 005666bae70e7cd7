namespace ObroRia.Models.Hivemind
{
    /// <summary>Which client sent a Hivemind event.</summary>
    public static class ClientType
    {
        public const string App = "app";
        public const string Extension = "extension";
    }
}
