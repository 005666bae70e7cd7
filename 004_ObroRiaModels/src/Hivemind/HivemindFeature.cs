namespace ObroRia.Models.Hivemind
{
    /// <summary>Names of the features whose use is reported to Hivemind.</summary>
    public static class HivemindFeature
    {
        public const string ItemShareClick = "item_share_click";
        public const string ItemShareGenerateLink = "item_share_generate_link";
    }
}
