namespace ObroRia.App.Resources
{
    /// <summary>
    /// Tooltips of the vault item list.
    /// </summary>
    public static class TooltipText
    {
        public const string VaultItemSearchTextBox = "Search your vault";
        public const string VaultItemAddNewButton = "Add a new item";
        public const string VaultItemAddNoteFormButton = "Add a new secure note";
        public const string VaultItemAddCreditCardFormButton = "Add a new credit card";
        public const string VaultItemImportLoginsFormButton = "Import logins from another password manager";
    }
}
