using System.Collections.Generic;
using ObroRia.Models.VaultItems.LoginItem;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Fills a login into the current page, with the host of the query it matched and that host's
    /// whitelist group, when known.
    /// </summary>
    public class FillLoginItemMessage : FillVaultItemMessage
    {
        public string QueryMatch { get; }

        public IEnumerable<string> WhitelistMatch { get; }

        public FillLoginItemMessage(LoginItem login) : this(login, null, null)
        {
        }

        public FillLoginItemMessage(LoginItem login, string queryMatch, IEnumerable<string> whitelistMatch) : base(login, false)
        {
            QueryMatch = queryMatch;
            WhitelistMatch = whitelistMatch;
        }
    }
}
