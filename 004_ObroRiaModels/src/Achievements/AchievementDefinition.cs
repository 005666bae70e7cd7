using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroRia.Models.Achievements
{
    /// <summary>
    /// One achievement as the app ships it (achievement_definitions.json): texts, art and the
    /// platforms it can be earned on.
    /// </summary>
    public class AchievementDefinition
    {
        [JsonConstructor]
        public AchievementDefinition(string achievementId, string name, string description, string funnyName, string unlockedDescription, string callToAction, IEnumerable<string> platform, string image, string video, string twitterGifLink, string facebookShareLink)
        {
            AchievementId = achievementId;
            Name = name;
            Description = description;
            FunnyName = funnyName;
            UnlockedDescription = unlockedDescription;
            CallToAction = callToAction;
            Platform = platform ?? new List<string>();
            Image = image;
            Video = video;
            TwitterGIFLink = twitterGifLink;
            FacebookShareLink = facebookShareLink;
        }

        [JsonProperty("achievementId")] public string AchievementId { get; }
        [JsonProperty("name")] public string Name { get; }
        [JsonProperty("description")] public string Description { get; }
        [JsonProperty("funnyName")] public string FunnyName { get; }
        [JsonProperty("unlockedDescription")] public string UnlockedDescription { get; }
        [JsonProperty("callToAction")] public string CallToAction { get; }
        [JsonProperty("platform")] public IEnumerable<string> Platform { get; }
        [JsonProperty("image")] public string Image { get; }
        [JsonProperty("video")] public string Video { get; }
        [JsonProperty("twitterGifLink")] public string TwitterGIFLink { get; }
        [JsonProperty("facebookShareLink")] public string FacebookShareLink { get; }
    }

    /// <summary>The platform names a definition's Platform lists.</summary>
    public static class Platforms
    {
        public const string Windows = "windows";
    }

    /// <summary>Ids of the achievements the app unlocks itself.</summary>
    public static class AchievementId
    {
        public const string StrongMasterPassword = "strongMasterPassword";
        public const string BrowserExtensionAddedWindows = "browserExtensionAddedWindows";
        public const string ImportItems = "importItems";
        public const string ImportItemsWindows = "importItemsWindows";
        public const string AddCreditCard = "addCreditCard";
        public const string AddSecureNote = "addSecureNote";
        public const string AccountUpgrade = "accountUpgrade";
        public const string ShareABear = "shareABear";
    }
}
