namespace ObroRia.Models.VaultItems
{
    public static class HostMatchExtension
    {
        /// <summary>
        /// Returns true for ExactMatch, Match or WhitelistMatch; DomainMatch does not count.
        /// </summary>
        public static bool IsMatch(this HostMatch h)
        {
            return h == HostMatch.ExactMatch || h == HostMatch.WhitelistMatch || h == HostMatch.Match;
        }

        /// <summary>
        /// Ranking weights: an exact or plain match gives 4, a whitelist or domain match gives 2, anything
        /// else 0.
        /// </summary>
        public static int GetRank(this HostMatch h)
        {
            switch (h)
            {
                case HostMatch.ExactMatch:
                case HostMatch.Match:
                    return 4;
                case HostMatch.WhitelistMatch:
                case HostMatch.DomainMatch:
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
