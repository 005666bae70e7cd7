/*
 * Keeps the user's achievement state in memory as a map from achievement id to UserAchievement,
 * built by joining achievement definitions embedded as JSON with unlock records kept in local
 * persistence. Logging in reloads that state and syncs it with the server, and logging out empties
 * it. A sync pushes local completions and sightings the server lacks, fetches the server list
 * again if anything was pushed, and rebuilds the map from the server data while keeping the local
 * watched flag. Unlocking, marking seen and finishing playback each replace one map entry with a
 * new UserAchievement, persist the whole list and raise events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations {
	internal class AchievementService : IAchievementService {
		private IPersistenceService PersistenceService { get; }
		private IAuthenticationService AuthService { get; }
		private IApiClientService ApiService { get; }
		private ILoggerService LoggerService { get; }
		private IHivemindService HivemindService { get; }
		private INotificationService NotificationService { get; }
		private IStorageService StorageService { get; }
		/// <summary>
		/// Replaced as a whole by LoadAchievements and SyncAchievementsAsync and edited one entry
		/// at a time elsewhere; it is first assigned when the constructor calls LoadAchievements.
		/// </summary>
		private Dictionary<string, UserAchievement> UserAchievements { get; set; }
		/// <summary>
		/// Callbacks keyed by achievement id. A later unlock of the same id overwrites the earlier
		/// callback, and AchievementFinishedPlaying removes the callback before running it.
		/// </summary>
		private Dictionary<string, Action> AchievementCallbacks { get; set; }

		/// <summary>
		/// Pending means completed but not yet watched. Ordering by Timestamp puts the oldest
		/// unlock first, which is the entry GetPendingAchievement returns.
		/// </summary>
		private IEnumerable<UserAchievement> PendingAchievements => UserAchievements.Values.Where(a => a.Completed && a.Watched == false).OrderBy(a => a.Timestamp);
		/// <summary>
		/// Only locked, unseen entries whose FreshUntil is set and still later than the current UTC
		/// time count; a null FreshUntil never counts.
		/// </summary>
		private IEnumerable<UserAchievement> UnseenAchievements => UserAchievements.Values.Where(a => !a.Seen && !a.Completed && a.FreshUntil != null && a.FreshUntil > DateTime.UtcNow);
		/// <summary>
		/// These unlock records are what SaveAchievements writes, so only entries present in the
		/// map are persisted.
		/// </summary>
		private IEnumerable<AchievementUnlock> AchievementUnlocks => UserAchievements.Values.Select(v => v.GetAchievementUnlock());

		public event EventHandler<AchievementUnlockedEventArgs> AchievementUnlocked;
		public event EventHandler<AchievementPlayedEventArgs> AchievementPlayed;
		public event EventHandler<EventArgs> AchievementsUpdated;
		public int PendingAchievementsCount => PendingAchievements.Count();

		/// <summary>
		/// Storage keys for the persisted unlock list and the discount threshold.
		/// </summary>
		internal static class PersistenceKey {
			public static readonly string AchievementUnlocks = "achievement_unlocks";
			public static readonly string AchievementDiscountThreshold = "achievement_discountthreshold";
		}

		private Dictionary<string, AchievementDefinition> DefaultAchievements = new Dictionary<string, AchievementDefinition>();


		/// <summary>
		/// Returned by GetAchievementDiscountThreshold when no threshold has been persisted yet.
		/// </summary>
		private static readonly int DEFAULT_DISCOUNT_THRESHOLD = 5;


		public AchievementService(IPersistenceService persistenceService, IAuthenticationService authService, IApiClientService apiService, ILoggerService loggerService, IHivemindService hivemindService, INotificationService notificationService, IStorageService storageService) {
			AchievementCallbacks = new Dictionary<string, Action>();
			PersistenceService = persistenceService;
			AuthService = authService;
			ApiService = apiService;
			LoggerService = loggerService;
			HivemindService = hivemindService;
			NotificationService = notificationService;
			StorageService = storageService;

			// Login reloads and syncs; both kinds of logout only clear memory.
			AuthService.LoggedOut += AuthService_LoggedOut;
			AuthService.SoftLoggedOut += AuthService_SoftLoggedOut;
			AuthService.LoggedIn += AuthService_LoggedIn;

			// Definitions must load first, because LoadAchievements drops any unlock that has no
			// matching definition.
			LoadAchievementDefinitions();
			LoadAchievements();
		}

		private void AuthService_LoggedIn(object sender, EventArgs e) {
			// The task is not awaited, so the handler returns before the reload and sync finish.
			Task.Run(async () => {
				LoadAchievements();
				await SyncAchievementsInternalAsync();
			});
		}

		private void AuthService_LoggedOut(object sender, EventArgs e) {
			Clear();
		}

		private void AuthService_SoftLoggedOut(object sender, EventArgs e) {
			Clear();
		}

		/// <summary>
		/// Nothing is persisted here, so the stored unlock list survives and the next
		/// LoadAchievements reads it back.
		/// </summary>
		private void Clear() {
			UserAchievements.Clear();
			AchievementCallbacks.Clear();
		}

		/// <summary>
		/// On duplicate ids the first record wins: for [A (completed), A (locked)] the result holds
		/// the completed one.
		/// </summary>
		private Dictionary<string, AchievementUnlock> AchievementUnlockListToDictionary(List<AchievementUnlock> achievementUnlocks) {
			Dictionary<string, AchievementUnlock> output = new Dictionary<string, AchievementUnlock>();
			foreach (AchievementUnlock unlock in achievementUnlocks) {
				if (!output.ContainsKey(unlock.AchievementId)) {
					output.Add(unlock.AchievementId, unlock);
				}
			}

			return output;
		}

		/// <summary>
		/// Only definitions that list the Windows platform get an entry, each as a fresh
		/// AchievementUnlock for that id.
		/// </summary>
		private List<AchievementUnlock> CreateDefaultAchievementUnlockList() {
			List<AchievementUnlock> achievements = new List<AchievementUnlock>();
			foreach (string id in DefaultAchievements.Values.Where(a => a.Platform.Contains(Models.Achievements.Platforms.Windows)).Select(a => a.AchievementId)) {
				achievements.Add(new AchievementUnlock(id));
			}

			return achievements;
		}

		private void LoadAchievementDefinitions() {
			// Load the achievement definitions from JSON.
			Assembly assembly = typeof(AchievementService).GetTypeInfo().Assembly;
			// The name must match the embedded resource's manifest name exactly.
			using (Stream stream = assembly.GetManifestResourceStream("ObroRia.Services.Resources.achievement_definitions.json")) {
				using (var reader = new StreamReader(stream)) {
					List<AchievementDefinition> achievementDefinitions = JsonConvert.DeserializeObject<List<AchievementDefinition>>(reader.ReadToEnd());
					// ToDictionary throws on a repeated AchievementId, so the JSON must hold each
					// id only once.
					DefaultAchievements = achievementDefinitions.ToDictionary(a => a.AchievementId, a => a);
				}
			}
		}

		private void LoadAchievements() {
			// Load achievement data from local storage.
			var achievementUnlocksResult = PersistenceService.GetObject<List<AchievementUnlock>>(PersistenceKey.AchievementUnlocks);
			// If the stored list can't be read, for example because nothing has been saved yet,
			// the Windows default list is used instead.
			List<AchievementUnlock> achievementUnlocks = achievementUnlocksResult.IsSuccess ? achievementUnlocksResult.Value : CreateDefaultAchievementUnlockList();

			Dictionary<string, UserAchievement> userAchievements = new Dictionary<string, UserAchievement>();
			foreach (AchievementUnlock unlock in achievementUnlocks) {
				// Unlocks whose id has no definition are skipped and will be gone after the next
				// save.
				if (DefaultAchievements.TryGetValue(unlock.AchievementId, out AchievementDefinition definition)) {
					userAchievements.Add(unlock.AchievementId, new UserAchievement(definition, unlock));
				}
			}

			UserAchievements = userAchievements;
			AchievementsUpdated?.Invoke(this, EventArgs.Empty);
		}

		private Result SaveAchievements() {
			return PersistenceService.Persist(PersistenceKey.AchievementUnlocks, AchievementUnlocks.ToList());
		}

		/// <summary>
		/// Virtual, so a derived class can replace the sync that the login handler runs.
		/// </summary>
		internal virtual async Task<Result> SyncAchievementsInternalAsync() {
			return await SyncAchievementsAsync();
		}

		/// <summary>
		/// Earned tracking happens only after the server accepts the completion.
		/// </summary>
		private async Task<Result> PostAchievementCompletedAsync(string achievementId) {
			Result result = await ApiService.PostAchievementCompletedAsync(achievementId);
			if (result.IsSuccess) {
				await HivemindService.TrackAchievementEarnedAsync(achievementId);
			}
			return result;
		}

		private async Task<Result> PostAchievementSeenAsync(string achievementId) {
			return await ApiService.PostAchievementSeenAsync(achievementId);
		}

		/// <summary>
		/// Starts three groups of posts: completed locally but absent on the server; completed
		/// locally but not completed on the server; seen and locked locally but not seen on the
		/// server. Seen-only entries absent from the server are not posted. The Select calls start
		/// the tasks when AddRange enumerates them.
		/// </summary>
		private List<Task> PushLocalAchievements(Dictionary<string, UserAchievement> localAchievements, Dictionary<string, AchievementUnlock> remoteAchievements) {
			List<Task> tasks = new List<Task>();

			tasks.AddRange(
				 localAchievements
					.Where(item => item.Value.Completed && !remoteAchievements.ContainsKey(item.Key))
					.Select(item => PostAchievementCompletedAsync(item.Value.AchievementId))
			);

			tasks.AddRange(
				 localAchievements
					.Where(item => item.Value.Completed && remoteAchievements.TryGetValue(item.Key, out AchievementUnlock result) && !result.Completed)
					.Select(item => PostAchievementCompletedAsync(item.Value.AchievementId))
			);

			tasks.AddRange(
				 localAchievements
					.Where(item => item.Value.Seen && !item.Value.Completed && remoteAchievements.TryGetValue(item.Key, out AchievementUnlock result) && !result.Seen)
					.Select(item => PostAchievementSeenAsync(item.Value.AchievementId))
			);

			return tasks;
		}

		/// <summary>
		/// Built only from the remote list, so local entries the server doesn't return are dropped.
		/// The local watched flag is carried over, and for a repeated remote id the last record
		/// wins through the indexer.
		/// </summary>
		private Dictionary<string, UserAchievement> UpdateLocalAchievements(Dictionary<string, UserAchievement> localAchievements, List<AchievementUnlock> remoteAchievements) {
			Dictionary<string, UserAchievement> output = new Dictionary<string, UserAchievement>();
			foreach (AchievementUnlock unlock in remoteAchievements) {
				if (DefaultAchievements.TryGetValue(unlock.AchievementId, out AchievementDefinition definition)) {
					localAchievements.TryGetValue(unlock.AchievementId, out UserAchievement local);
					output[unlock.AchievementId] = new UserAchievement(definition, unlock, local?.Watched);
				}
			}

			return output;
		}

		private async Task UpdateAchievementDiscountThreshold() {
			Result<int> result = await ApiService.GetAchievementDiscountThreshold();
			if (result.IsSuccess) {
				// A failed fetch keeps the previously stored threshold; the result of Persist is
				// not checked.
				PersistenceService.Persist(PersistenceKey.AchievementDiscountThreshold, result.Value);
			}
		}

		public int GetAchievementDiscountThreshold() {
			Result<int> result = PersistenceService.GetObject<int>(PersistenceKey.AchievementDiscountThreshold);
			if (result.IsSuccess) {
				return result.Value;
			}

			return DEFAULT_DISCOUNT_THRESHOLD;
		}

		/// <summary>
		/// Virtual hook around PushLocalAchievements so a derived class can change what gets
		/// pushed.
		/// </summary>
		internal virtual List<Task> PushLocalAchievementsInternal(Dictionary<string, UserAchievement> localAchievements, Dictionary<string, AchievementUnlock> remoteAchievements) {
			return PushLocalAchievements(localAchievements, remoteAchievements);
		}

		/// <summary>
		/// Virtual hook around UpdateLocalAchievements so a derived class can change how the map is
		/// rebuilt.
		/// </summary>
		internal virtual Dictionary<string, UserAchievement> UpdateLocalAchievementsInternal(Dictionary<string, UserAchievement> localAchievements, List<AchievementUnlock> remoteAchievements) {
			return UpdateLocalAchievements(localAchievements, remoteAchievements);
		}

		/// <summary>
		/// The threshold update starts first and is awaited last, so it runs alongside the
		/// achievement sync. On an early failure return it is left running without being awaited.
		/// </summary>
		public async Task<Result> SyncAchievementsAsync() {
			// Update the achievement threshold for CC discount.
			var updateThresholdTask = UpdateAchievementDiscountThreshold();

			// Pull any achievements the user already has but aren't on the server yet and sync them
			var getAchievementsResult = await ApiService.GetAchievementsAsync();
			// Local state stays unchanged when the first fetch fails.
			if (!getAchievementsResult.IsSuccess) {
				return getAchievementsResult;
			}

			// Push any existing achievements to the server that don't exist there
			var pushTasks = PushLocalAchievementsInternal(UserAchievements, AchievementUnlockListToDictionary(getAchievementsResult.Value));

			// If we synced any data above, call the server to get all of our achievements as the final and sanctioned record of the user.
			if (pushTasks.Count > 0) {
				// A failed push doesn't stop the sync. The second fetch is taken as the record,
				// and it reflects whatever the posts actually stored.
				await Task.WhenAll(pushTasks);
				getAchievementsResult = await ApiService.GetAchievementsAsync();
				if (!getAchievementsResult.IsSuccess) {
					return getAchievementsResult;
				}
			}

			// The current map is passed in only as the source of the watched flags.
			UserAchievements = UpdateLocalAchievementsInternal(UserAchievements, getAchievementsResult.Value);

			AchievementsUpdated?.Invoke(this, EventArgs.Empty);

			// The result of the save is ignored; the in-memory map is already updated.
			SaveAchievements();

			// Wait for the threshold update to finish.
			await updateThresholdTask;


			return Result.Success();
		}

		/// <summary>
		/// The list is a new copy, but its entries are the same objects held in the map.
		/// </summary>
		public List<UserAchievement> GetAchievements() {
			return new List<UserAchievement>(UserAchievements.Values);
		}

		public List<UserAchievement> GetUnseenAchievements() {
			return UnseenAchievements.ToList();
		}

		/// <summary>
		/// A definition-only fallback is not stored in the map; UnlockAchievementAsync adds it
		/// through the indexer.
		/// </summary>
		public UserAchievement GetAchievement(string achievementId) {
			if (UserAchievements.TryGetValue(achievementId, out UserAchievement value)) {
				return value;
			}
			else {
				// as a fallback case, use the default defined achievement object but a default (locked) unlock object.
				var definition = GetAchievementDefinition(achievementId);
				if (definition != null)
					return new UserAchievement(definition, new AchievementUnlock(achievementId));
			}
			return null;
		}

		internal AchievementDefinition GetAchievementDefinition(string achievementId) {
			return DefaultAchievements.TryGetValue(achievementId, out AchievementDefinition value) ? value : null;
		}

		/// <summary>
		/// Checks run in order: unknown id, already completed, not available on Windows. With
		/// replayIfUnlocked a completed achievement skips both of the last two checks and raises
		/// the event again without posting.
		/// </summary>
		public async Task<Result> UnlockAchievementAsync(string achievementId, Action onFinish = null, bool replayIfUnlocked = false) {
			UserAchievement achievement = GetAchievement(achievementId);

			// Sanity checks
			if (achievement == null) {
				LoggerService.Log($"AchievementService: {achievementId} is not a valid achievement.", LogLevel.Warn);
				return Result.Failure(ErrorType.Validation, ErrorSubType.InvalidData);
			}

			if (achievement.Completed && !replayIfUnlocked) {
				LoggerService.Log($"AchievementService: {achievementId} is already unlocked.");
				return Result.Failure(ErrorType.Validation, ErrorSubType.AlreadyExists);
			}

			if (!achievement.Platform.Contains(Models.Achievements.Platforms.Windows) && !(achievement.Completed && replayIfUnlocked)) {
				LoggerService.Log($"AchievementService: {achievementId} can't be unlocked on Windows.", LogLevel.Warn);
				return Result.Failure(ErrorType.Validation, ErrorSubType.InvalidDevice);
			}

			// Set unlock data
			bool wasUnlocked = achievement.Completed;
			// Stays null unless a server post is started below.
			Task<Result> postResult = null;

			// Only unlock / POST the achievement to API when the achievement hasn't been previously unlocked.
			// This avoids the complexity of needing to verify that the server won't update the achievement results.
			if (!achievement.Completed) {
				// The post starts before the local update and is awaited last, so local state,
				// events and notifications don't wait for the network. The caller receives the
				// server's result.
				postResult = PostAchievementCompletedAsync(achievementId);

				// Save the updated dictionary after replacing the UserAchievement with the new unlock data.
				achievement = new UserAchievement(achievement, true, DateTime.UtcNow, false, true);
				UserAchievements[achievement.AchievementId] = achievement;

				SaveAchievements();
			}

			if (onFinish != null) {
				// Runs later from AchievementFinishedPlaying.
				AchievementCallbacks[achievementId] = onFinish;
			}

			// This is logged for replays as well, not only for first-time unlocks.
			LoggerService.Log($"AchievementService: Unlocked {achievementId}");

			// Simple unlock notification
			AchievementUnlockedEventArgs eventArgs = new AchievementUnlockedEventArgs(achievement, wasUnlocked);
			AchievementUnlocked?.Invoke(this, eventArgs);

			// A handler can set Handled to suppress the notification. A replay of an already
			// watched achievement shows nothing.
			if (!eventArgs.Handled && achievement.Watched == false) {
				// With two or more pending, every pending one goes into one combined notification
				// instead of only this achievement.
				if (PendingAchievementsCount > 1) {
					// Clobber the achievements and run a modal with all of them
					NotificationService.ShowMultiAchievementNotification(PendingAchievements.Cast<AchievementDefinition>().ToList());
				}
				else {
					// Create a notification for this single achievement
					NotificationService.ShowAchievementNotification(achievement);
				}
				AchievementsUpdated?.Invoke(this, EventArgs.Empty);
			}

			if (postResult != null) {
				return await postResult;
			}

			return Result.Success();
		}

		public async Task<Result> SeenAchievementAsync(string achievementId) {
			UserAchievement achievement = GetAchievement(achievementId);

			// Sanity checks
			if (achievement == null) {
				LoggerService.Log($"AchievementService: {achievementId} is not a valid achievement.", LogLevel.Warn);
				return Result.Failure(ErrorType.Validation, ErrorSubType.InvalidData);
			}

			// A completed achievement is treated as seen by the unlock step, so this also rejects
			// those.
			if (achievement.Seen) {
				LoggerService.Log($"AchievementService: {achievementId} has already been revealed.", LogLevel.Warn);
				return Result.Failure(ErrorType.Validation, ErrorSubType.AlreadySeen);
			}

			// As with unlocking, the post runs while local state is saved, and its result is what
			// the caller gets.
			var postResult = PostAchievementSeenAsync(achievementId);

			// Save the updated dictionary after replacing the UserAchievement with the new unlock data.
			achievement = new UserAchievement(achievement, achievement.Completed, achievement.Timestamp, achievement.Watched, true);
			UserAchievements[achievement.AchievementId] = achievement;

			SaveAchievements();
			AchievementsUpdated?.Invoke(this, EventArgs.Empty);

			LoggerService.Log($"AchievementService: Seen {achievementId}");

			// A server failure here leaves the local entry marked seen.
			return await postResult;
		}

		public bool HasPendingAchievement() {
			return PendingAchievementsCount > 0;
		}

		public bool HasUnseenAchievement() {
			return UnseenAchievements.Any();
		}

		public List<UserAchievement> GetPendingAchievements() {
			return PendingAchievements.ToList();
		}

		public UserAchievement GetPendingAchievement() {
			return PendingAchievements.FirstOrDefault();
		}

		/// <summary>
		/// The callback is removed before it runs, so it fires at most once per unlock. It still
		/// runs when the id is not in the map.
		/// </summary>
		public void AchievementFinishedPlaying(UserAchievement achievement) {
			if (AchievementCallbacks.TryGetValue(achievement.AchievementId, out Action callback)) {
				AchievementCallbacks.Remove(achievement.AchievementId);
			}

			if (UserAchievements.TryGetValue(achievement.AchievementId, out UserAchievement userAchievement)) {
				// Watched is set only once, so the save and both events fire only on the first
				// finish.
				if (userAchievement.Watched != true) {
					userAchievement = new UserAchievement(userAchievement, watched: true);
					UserAchievements[userAchievement.AchievementId] = userAchievement;

					SaveAchievements();
					AchievementPlayed?.Invoke(this, new AchievementPlayedEventArgs(userAchievement));
					AchievementsUpdated?.Invoke(this, EventArgs.Empty);
				}
			}

			callback?.Invoke();
		}

		/// <summary>
		/// Fails with Validation for a null achievement and with Network when the download fails.
		/// The write's outcome is not checked before the path is returned.
		/// </summary>
		public async Task<Result<string>> SaveAchievementGIF(UserAchievement achievement, string downloadFolder) {
			if (achievement == null) {
				return Result<string>.Failure(ErrorType.Validation);
			}

			// The achievement's display name is used in the file name as it is.
			string path = Path.Combine(downloadFolder, "ObroRia Achievement - " + achievement.Name + ".gif");
			Result<byte[]> result = await ApiService.GetFileBytesAsync(GetAchievementGIFLink(achievement));
			if (result.IsSuccess) {
				await StorageService.WriteDataAsync(path, result.Value);
				return Result<string>.Success(path);
			}
			else {
				return Result<string>.Failure(ErrorType.Network);
			}
		}

		private string GetAchievementGIFLink(UserAchievement achievement) {
			string baseUrl = "https://www.media.example/static/images/social-gifs/";
			// One id maps to a separate file name; every other id is used directly as the file
			// name.
			string fileName = achievement.AchievementId == AchievementId.AddCreditCard ? "creditCardAddedWindows" : achievement.AchievementId;
			return baseUrl + fileName + ".gif";
		}
	}
}
