/*
 * Joins an achievement definition with one user's unlock record: the base constructor receives the
 * definition's display fields, and this class's get-only properties hold the per-user state.
 * Because those properties can't be set after construction, each change is made by the copy
 * constructors, which build a new instance from an existing one and carry over every field they
 * are not given. GetAchievementUnlock goes the other way and packs the per-user state back into an
 * AchievementUnlock.
 */
using System;
using System.Collections.Generic;

namespace ObroRia.Models.Achievements
{
    public class UserAchievement : AchievementDefinition
    {
        /// <summary>
        /// Nothing here checks that the unlock belongs to this definition, and GetAchievementUnlock
        /// later writes out the definition's AchievementId.
        /// </summary>
        public UserAchievement(AchievementDefinition a, AchievementUnlock unlock) : base(a.AchievementId, a.Name, a.Description, a.FunnyName, a.UnlockedDescription, a.CallToAction, a.Platform, a.Image, a.Video, a.TwitterGIFLink, a.FacebookShareLink)
        {
            Completed = unlock.Completed;
            Watched = unlock.Watched;
            Timestamp = unlock.Timestamp;
            GroupId = unlock.GroupId;
            Priority = unlock.Priority;
            FreshUntil = unlock.FreshUntil;
            Seen = unlock.Seen;
            EligibleForDiscount = unlock.EligibleForDiscount;
        }

        public bool Completed { get; }
        /// <summary>
        /// Nullable, so null is a third state apart from true and false.
        /// </summary>
        public bool? Watched { get; }
        public DateTime? Timestamp { get; }
        public string GroupId { get; }
        public int Priority { get; }
        public DateTime? FreshUntil { get; }
        public bool Seen { get; }

        public bool EligibleForDiscount { get; }

        /// <summary>
        /// All fields are set here, and the two public copy constructors chain to it.
        /// </summary>
        private UserAchievement(string achievementId, string name, string description, string funnyName, string unlockedDescription, string callToAction, IEnumerable<string> platform, string image, string video, string twitterGifLink, string facebookShareLink, bool completed, bool? watched, DateTime? timestamp, string groupId, int priority, DateTime? freshUntil, bool seen, bool eligibleForDiscount) 
            : base(achievementId, name, description, funnyName, unlockedDescription, callToAction, platform, image, video, twitterGifLink, facebookShareLink)
        {
            Completed = completed;
            Watched = watched;
            Timestamp = timestamp;
            GroupId = groupId;
            Priority = priority;
            FreshUntil = freshUntil;
            Seen = seen;
            EligibleForDiscount = eligibleForDiscount;
        }

        /// <summary>
        /// Group, priority, freshness and discount eligibility come from a; only these four values
        /// change.
        /// </summary>
        public UserAchievement(UserAchievement a, bool completed, DateTime? timestamp, bool? watched, bool seen) :
            this(a.AchievementId, a.Name, a.Description, a.FunnyName, a.UnlockedDescription, a.CallToAction, a.Platform, a.Image, a.Video, a.TwitterGIFLink, a.FacebookShareLink,
                completed, watched, timestamp, a.GroupId, a.Priority, a.FreshUntil, seen, a.EligibleForDiscount)
        {            
        }


        /// <summary>
        /// Copy that changes only Watched.
        /// </summary>
        public UserAchievement(UserAchievement a, bool? watched) 
            : this(a.AchievementId, a.Name, a.Description, a.FunnyName, a.UnlockedDescription, a.CallToAction, a.Platform, a.Image, a.Video, a.TwitterGIFLink, a.FacebookShareLink,
                a.Completed, watched, a.Timestamp, a.GroupId, a.Priority, a.FreshUntil, a.Seen, a.EligibleForDiscount)
        { }


        public UserAchievement(AchievementDefinition a, AchievementUnlock unlock, bool? watched)
            :this(a, unlock)
        {
            // Overwrites the value copied from unlock.Watched by the chained constructor, so that
            // value is ignored.
            Watched = watched;
        }
        
        /// <summary>
        /// Round trip: new UserAchievement(def, unlock).GetAchievementUnlock() returns the same
        /// eight state values, with def's AchievementId.
        /// </summary>
        public AchievementUnlock GetAchievementUnlock()
        {
            return new AchievementUnlock(this.AchievementId, Completed, Watched, Timestamp, GroupId, Priority, FreshUntil, Seen, EligibleForDiscount);
        }
    }
}
