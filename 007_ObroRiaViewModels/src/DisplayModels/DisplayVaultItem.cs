namespace ObroRia.ViewModels.DisplayModels
{
    /// <summary>
    /// Base list entry; NameInitial is the group header the list sorts items under.
    /// </summary>
    public abstract class DisplayVaultItem
    {
        public string NameInitial { get; private set; } // beginning character of name
        public string Name { get; private set; } // item name
        public string Detail { get; private set; } // secondary info for the item (for login account, for credit card type)
        public DisplayVaultItem(string name, string detail) //without header override
        {
            Name = name;
            Detail = detail;
            //set the name initial
            if (string.IsNullOrEmpty(name) || char.IsWhiteSpace(name, 0)) NameInitial = "(No Category)";
            else if (char.IsSymbol(name, 0) || char.IsPunctuation(name, 0) || char.IsSeparator(name, 0)) NameInitial = "#";
            else if (char.IsNumber(name, 0)) NameInitial = "#";
            else NameInitial = Name.Substring(0, 1).ToUpper();
        }
        /// <summary>
        /// The header is used exactly as given, with no grouping rules applied.
        /// </summary>
        public DisplayVaultItem(string name, string detail, string headerOverride)
        {
            Name = name;
            Detail = detail;
            NameInitial = headerOverride;
        }
    }
}
