/*
 * Keeps the local vault store and the server in step, and runs a few upkeep jobs alongside. A pass
 * starts from a vault unlock, a change to the vault's contents, a three-minute timer or a direct
 * call to SyncWithServerAsync. Each pass pushes new local items and queued deletions first. It
 * then refreshes the vault list, and for each vault it fetches items it lacks, refetches items
 * whose revealed state differs, and removes items the server reports as deleted. Every step
 * gathers its errors instead of stopping, and the public status, with its change event, reports
 * the outcome of the whole pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Network;
using ObroRia.Models.User;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// The constructor subscribes to the vault's lock, unlock and content-change events. From then
    /// on, sync passes can start without any caller asking for one.
    /// </summary>
    public class SyncService : ISyncService
    {
        #region internal
        internal static class PersistenceKey
        {
            /// <summary>
            /// Holds the time of the last successful snapshot send, stored in the "u" format. When
            /// the key is missing, no snapshot has been recorded and the next pass sends one.
            /// </summary>
            public static readonly string VaultSnapshotTimestamp = "vault_snapshot_timestamp";
        }


        /// <summary>
        /// Pulls the server's vault list and upserts each vault locally. A failed GET returns its
        /// own error before any local write. A failed upsert is logged and collected, but the loop
        /// goes on, and one or more such failures become a single ErrorSaving failure.
        /// </summary>
        internal async Task<Result> UpdateVaultsAsync()
        {
            LoggerService.Log("SyncService: starting UpdateVaults");
            // Vaults made on this device that the server has not listed yet (no sync date) are
            // posted first, so the list below holds them under their own names; one the server
            // doesn't take is posted again on the next sync.
            var newVaults = VaultService.GetVaults().Value?.Where(v => v.DateSynced == null)
                .Select(v => ApiClientService.BuildPostVaultOperation(v.Uuid, v)).ToList();
            // If GetVaults fails, its Value is null, so newVaults is null and Count > 0 on the
            // null int? is false, and nothing is posted.
            if (newVaults?.Count > 0)
            {
                await ApiClientService.SendBatchVaultItemRequestAsync(newVaults);
            }
            var vaultResult = await ApiClientService.GetVaultsAsync();
            if (!vaultResult.IsSuccess)
            {
                return Result.Failure(vaultResult.Error);
            }

            var errors = new List<Error>();

            var vaults = vaultResult.Value;
            foreach (var vault in vaults)
            {
                var updateResult = VaultService.UpdateOrInsertVault(vault);
                if (!updateResult.IsSuccess)
                {
                    LoggerService.Log($"SyncService: error updating vault - {updateResult.Error}", LogLevel.Error);
                    errors.Add(updateResult.Error);
                }
            }

            // Example: four vaults with one failed upsert log "1 errors" and "3 Vaults updated".
            LoggerService.Log($"SyncService: finished UpdateVaults with {errors.Count} errors. {vaults.Count - errors.Count} Vaults updated.");
            if (errors.Count > 0)
            {
                return Result.Failure(ErrorType.ErrorSaving);
            }
            return Result.Success();
        }

        /// <summary>
        /// Compares the server's sync list for one vault with a local map from uuid to revealed
        /// state. Items whose revealed state disagrees are deleted and refetched, server-only items
        /// are fetched, and server-side deletions are applied. The later steps still run after an
        /// earlier one fails, and all failures collapse into one Unknown failure.
        /// </summary>
        internal async Task<Result> UpdateVaultItemsForVaultAsync(Vault vault)
        {
            LoggerService.Log("SyncService: starting UpdateVaultItems for Vault " + vault.Name);
            var getSyncListResult = await ApiClientService.GetVaultSyncListAsync(vault);

            if (!getSyncListResult.IsSuccess)
            {
                LoggerService.Log("SyncService: UpdateVaultItems failed to retrieve sync list for Vault " + vault.Name, logLevel:LogLevel.Error);
                return Result.Failure(getSyncListResult.Error);
            }

            //Get hash of all current VaultItems in the vault by Uuid
            var getVaultItemsResult = VaultService.GetVaultItemUuidsForVault(vault);
            if (!getVaultItemsResult.IsSuccess)
            {
                LoggerService.Log("SyncService: UpdateVaultItems failed to get VaultItems for Vault " + vault.Name, logLevel: LogLevel.Error);
                return Result.Failure(getVaultItemsResult.Error);
            }

            var errors = new List<Error>();
            var syncItems = getSyncListResult.Value.VaultItems;
            var localItems = getVaultItemsResult.Value;

            // Delete local items whose revealed state differs from the server
            var itemsToDelete = syncItems
                .Where(i =>
                {
                    // Only items held both locally and on the server can be deleted here. The bool
                    // says whether the stored copy is revealed.
                    if(localItems.TryGetValue(i.Uuid, out bool isItemRevealed))
                    {
                        // A null ShouldBeRevealed keeps the local copy as it is. Example: the
                        // server says true and the local copy is false, so the item is deleted and
                        // then fetched again.
                        return i.ShouldBeRevealed.HasValue && i.ShouldBeRevealed.Value != isItemRevealed;
                    }

                    return false;
                })
                .Select(i => i.Uuid)
                .ToList();

            // Each uuid in this list is also fetched below, even when its delete failed.
            foreach (var uuid in itemsToDelete)
            {
                var deleteResult = VaultService.DeleteVaultItemFromUuid(uuid, vault.Uuid);
                if (!deleteResult.IsSuccess)
                {
                    errors.Add(deleteResult.Error);
                    LoggerService.Log("SyncService: UpdateVaultItems failed to delete partial item for Vault " + vault.Name, logLevel: LogLevel.Error);
                }
            }

            // Go to the server to get items someone else created
            var serverOnlyItems = syncItems.Where(i => !localItems.ContainsKey(i.Uuid)).Select(i => i.Uuid);
            // Example: the server lists A, B and C, and the local map holds A:false and B:true.
            // The server wants A revealed, so A is deleted. C exists only on the server. The fetch
            // list is then [C, A].
            var uuidsToFetch = serverOnlyItems.Concat(itemsToDelete).ToList();

            // A fetch failure is collected and does not stop the deletion step that follows.
            var fetchResult = await FetchNewVaultItemsAsync(uuidsToFetch, vault.Uuid);
            if (!fetchResult.IsSuccess)
            {
                errors.Add(fetchResult.Error);
            }

            // Delete local Items some other device has deleted
            var deletedResult = DeleteLocalVaultItems(getSyncListResult.Value.DeletedVaultItems, vault.Uuid);
            if (!deletedResult.IsSuccess)
            {
                errors.Add(deletedResult.Error);
            }

            LoggerService.Log("SyncService: finished UpdateVaultItems for Vault " + vault.Name);
            if (errors.Count > 0)
            {
                // The specific errors from the steps reach only the log; the caller sees Unknown.
                return Result.Failure(ErrorType.Unknown);
            }
            return Result.Success();
        }

        /// <summary>
        /// Applies deletions the server reports for one vault. A NotFound result means the item is
        /// already gone locally, so it is counted apart and is not a failure. Repeated reports of
        /// the same deletion therefore do no harm.
        /// </summary>
        internal Result DeleteLocalVaultItems(ICollection<VaultSyncEntry> items, string vaultUuid)
        {
            LoggerService.Log("SyncService: starting DeleteLocalVaultItems");


            var errors = new List<Error>();
            var itemsNotFound = new List<string>();
            foreach (var item in items)
            {
                var result = VaultService.DeleteVaultItemFromUuid(item.Uuid, vaultUuid);
                if (!result.IsSuccess)
                {
                    if (result.Error.Type == ErrorType.NotFound)
                    {
                        itemsNotFound.Add(item.Uuid);
                    }
                    else
                    {
                        errors.Add(result.Error);
                        LoggerService.Log($"SyncService: error deleting local vault item - {result.Error}", LogLevel.Error);
                    }
                }
            }

            // Example: five entries with one NotFound and one other error log "1 errors" and
            // "Deleted 3 of 5 entries".
            LoggerService.Log($"SyncService: finished DeleteLocalVaultItems with {errors.Count} errors. Deleted {items.Count - errors.Count - itemsNotFound.Count} of {items.Count} entries.");
            if (errors.Count > 0)
            {
                return Result.Failure(ErrorType.ErrorSaving);
            }
            return Result.Success();
        }

        /// <summary>
        /// Builds one GET operation per uuid, taking the uuids in reverse order. It cuts them into
        /// batches of MAX_BATCH_SIZE and sends the batches one after another, inserting each body
        /// that comes back with status 200. Example: 23 uuids give batches of 10, 10 and 3. Any
        /// collected error becomes an Unknown failure.
        /// </summary>
        internal async Task<Result> FetchNewVaultItemsAsync(ICollection<string> uuids, string vaultUuid)
        {
            LoggerService.Log("SyncService: starting FetchNewVaultItems");
            // The outer list starts with one empty batch, so the first Add has a target. A new
            // batch opens as soon as the current one reaches the limit.
            var batchedUuidLists = new List<List<BatchOperationRequest<ApiVaultItem>>> {new List<BatchOperationRequest<ApiVaultItem>>()};
            var currentBatch = batchedUuidLists[0];
            // Batch up all of the uuids we need to get and chunk by MAX_BATCH_ITEMS
            foreach (var uuid in uuids.Reverse())
            {
                // The uuid is passed both as the operation's id and as the item's uuid.
                currentBatch.Add(ApiClientService.BuildGetVaultItemOperation(uuid, uuid, vaultUuid));
                if (currentBatch.Count >= MAX_BATCH_SIZE)
                {
                    currentBatch = new List<BatchOperationRequest<ApiVaultItem>>();
                    batchedUuidLists.Add(currentBatch);
                }
            }

            var errors = new List<Error>();

            // Send the requests, insert any new vault items
            foreach (var uuidList in batchedUuidLists)
            {
                // A failed send skips only this batch's items; later batches are still sent.
                var batchResult = await ApiClientService.SendBatchVaultItemRequestAsync(uuidList);
                if (!batchResult.IsSuccess)
                {
                    LoggerService.Log($"SyncService: error while sending batch get vault items, {batchResult.Error}");
                    errors.Add(batchResult.Error);
                    continue;
                }

                foreach (var response in batchResult.Value)
                {
                    // Any status other than 200 counts as one error for that item, and its body is
                    // not inserted.
                    if (response.Status != 200)
                    {
                        errors.Add(new Error(ErrorType.ApiError));
                        LoggerService.Log($"SyncService: api error, status code {response.Status}");
                        continue;
                    }

                    var insertResult = VaultService.InsertApiVaultItem(response.Body);
                    if (!insertResult.IsSuccess)
                    {
                        errors.Add(insertResult.Error);
                        LoggerService.Log($"SyncService: error inserting new vault item - {insertResult.Error}");
                    }
                }
            }

            LoggerService.Log($"SyncService: finished FetchNewVaultItems with {errors.Count} errors. Added {uuids.Count - errors.Count} new items.");

            if (errors.Count > 0)
            {
                return Result.Failure(ErrorType.Unknown);
            }
            return Result.Success();
        }

        /// <summary>
        /// Sends a DELETE for each queued pending delete. Afterwards it clears from the local queue
        /// each entry that no failed batch and no non-200 response named. Entries that were named
        /// stay queued and are sent again on a later pass.
        /// </summary>
        internal async Task<Result> DeletePendingVaultItemsAsync()
        {
            var pendingDeletesResult = VaultService.GetPendingDeletes();
            if (!pendingDeletesResult.IsSuccess)
            {
                LoggerService.Log($"SyncService: error while retrieving pending deletes, {pendingDeletesResult.Error}", LogLevel.Error);
                return Result.Failure(pendingDeletesResult.Error);
            }

            // Returning early on an empty queue means no batch request is built or sent.
            if (pendingDeletesResult.Value.Count == 0)
            {
                return Result.Success();
            }

            // The dictionary is keyed by uuid. A second queued entry with the same uuid gets no
            // request of its own, and only the first entry's VaultUuid is used when clearing the
            // queue below.
            var itemsToDelete = new Dictionary<string, PendingDelete>();
            var batchedUuidLists = new List<List<BatchOperationRequest<ApiVaultItem>>> { new List<BatchOperationRequest<ApiVaultItem>>() };
            var currentBatch = batchedUuidLists[0];

            foreach (var pendingDelete in pendingDeletesResult.Value)
            {
                if (!itemsToDelete.ContainsKey(pendingDelete.Uuid))
                {
                    currentBatch.Add(ApiClientService.BuildDeleteVaultItemOperation(pendingDelete.Uuid, pendingDelete));
                    itemsToDelete.Add(pendingDelete.Uuid, pendingDelete);

                    if (currentBatch.Count >= MAX_BATCH_SIZE)
                    {
                        currentBatch = new List<BatchOperationRequest<ApiVaultItem>>();
                        batchedUuidLists.Add(currentBatch);
                    }
                }
            }


            var errors = new List<Error>();
            foreach (var batchRequest in batchedUuidLists)
            {
                // Send the batch request
                var batchResult = await ApiClientService.SendBatchVaultItemRequestAsync(batchRequest);
                // If batch send failed, dump error out
                if (!batchResult.IsSuccess)
                {
                    LoggerService.Log(
                        $"SyncService: error while sending batch vault items, {batchResult.Error}", LogLevel.Error);
                    errors.Add(batchResult.Error);
                    // A failed send drops every entry of this batch from the dictionary, so all of
                    // them stay queued. This removal by r.Id matches the dictionary only when the
                    // operation's id is the item's uuid.
                    batchRequest.ForEach(r => itemsToDelete.Remove(r.Id));
                    continue;
                }

                // Go through each result in the batch response and verify the item was in fact deleted.
                foreach (var response in batchResult.Value)
                {
                    // Failed result
                    if (response.Status != 200)
                    {
                        // A rejected item is likewise kept in the queue, while the rest of its
                        // batch is still cleared.
                        itemsToDelete.Remove(response.Id);
                        errors.Add(new Error(ErrorType.ApiError));
                        LoggerService.Log($"SyncService: api error, status code {response.Status}");
                    }
                }
            }

            //Remove any non error items
            foreach (var pendingDelete in itemsToDelete.Values)
            {
                // The entries left at this point are the ones the server did not reject.
                var removeResult = VaultService.DeleteFromPendingDelete(pendingDelete.Uuid, pendingDelete.VaultUuid);
                if (!removeResult.IsSuccess)
                {
                    errors.Add(removeResult.Error);
                    LoggerService.Log(
                        $"SyncService: error removing vault item from PendingDelete - {removeResult.Error}",
                        LogLevel.Error);
                }
            }


            if (errors.Count > 0)
            {
                return Result.Failure(ErrorType.ErrorSaving);
            }
            return Result.Success();
        }


        /// <summary>
        /// Posts every item that has not been synced, in batches of MAX_BATCH_SIZE_POST, and
        /// records a sync date for each item the server created. Example: 12 items give requests of
        /// 5, 5 and 2. If one of them gets a 400, successCount ends at 11 and one ApiError is
        /// collected.
        /// </summary>
        internal async Task<Result> PushNewVaultItemsAsync()
        {
            LoggerService.Log("SyncService: starting PushNewVaultItems");
            var unsyncedResult = VaultService.GetUnsyncedVaultItems();
            if (!unsyncedResult.IsSuccess)
            {
                LoggerService.Log($"SyncService: error getting unsynced VaultItems - {unsyncedResult.Error}", LogLevel.Error);
                return Result.Failure(unsyncedResult.Error);
            }

            if (unsyncedResult.Value.Count == 0)
            {
                LoggerService.Log("SyncService: finished PushNewVaultItems, no new VaultItems");
                return Result.Success();
            }
            var batchedUuidLists = new List<List<BatchOperationRequest<ApiVaultItem>>> {new List<BatchOperationRequest<ApiVaultItem>>()};
            var currentBatch = batchedUuidLists[0];

            // Prepare the push batching
            foreach (var unsyncedItem in unsyncedResult.Value)
            {
                currentBatch.Add(ApiClientService.BuildPostVaultItemOperation(unsyncedItem.Uuid, unsyncedItem));

                // POST batches use the smaller limit of 5, while GET and DELETE batches use 10.
                if (currentBatch.Count >= MAX_BATCH_SIZE_POST)
                {
                    currentBatch = new List<BatchOperationRequest<ApiVaultItem>>();
                    batchedUuidLists.Add(currentBatch);
                }
            }

            var errors = new List<Error>();
            int successCount = 0;

            // Send the batched requests to the server.
            foreach (var batchRequest in batchedUuidLists)
            {
                // Send the batch request
                var batchResult = await ApiClientService.SendBatchVaultItemRequestAsync(batchRequest);

                // If batch send failed, dump error out
                if (!batchResult.IsSuccess)
                {
                    // UpdateVaultItemSyncDate is not called for any item of a failed batch, so
                    // none of them gets a sync date here.
                    errors.Add(batchResult.Error);
                    continue;
                }

                // Go through each result in the batch response and update the vault item.
                foreach (var response in batchResult.Value)
                {
                    // Good result
                    if (response.Status == 201 && response.Body != null)
                    {
                        // response.Id picks the local item that the server's returned copy belongs
                        // to.
                        var updateResult = VaultService.UpdateVaultItemSyncDate(response.Body, response.Id);
                        if (updateResult.IsSuccess)
                        {
                            successCount += 1;
                        }
                        else
                        {
                            errors.Add(updateResult.Error);
                            LoggerService.Log(
                                $"SyncService: error updating vault item sync date - {updateResult.Error}",
                                LogLevel.Error);
                        }
                    }
                    else
                    {
                        // A 201 that has no body is also counted as an ApiError, so only 201
                        // together with a body counts as a success.
                        errors.Add(new Error(ErrorType.ApiError));
                        LoggerService.Log($"SyncService: api error, status code {response.Status}");
                    }
                }
            }

            LoggerService.Log($"SyncService: finished PushNewVaultItems with {errors.Count} errors. Pushed {successCount} new VaultItems.", LogLevel.Debug);

            if (errors.Count > 0)
            {
                return Result.Failure(ErrorType.ErrorSaving);
            }
            return Result.Success();
        }

        /// <summary>
        /// Sends the usage snapshot at most about once every 24 hours. The timestamp is persisted
        /// only after a successful send, so a failed send is tried again on the next pass. Nothing
        /// reports an outcome to the caller.
        /// </summary>
        internal async Task UpdateVaultSnapshotAsync()
        {
            string VaultSnapshotDateUTC;
            var lastVaultSnapshotTimeResult = PersistenceService.GetString(PersistenceKey.VaultSnapshotTimestamp);
            if (!lastVaultSnapshotTimeResult.IsSuccess)
            {
                var result = await SendVaultSnapshotAsync();
                if (result.IsSuccess)
                {
                    // The "u" format writes UTC time as a sortable string ending in Z, which
                    // TryParse reads back on a later pass.
                    VaultSnapshotDateUTC = DateTime.UtcNow.ToString("u");
                    PersistenceService.Persist(PersistenceKey.VaultSnapshotTimestamp, VaultSnapshotDateUTC);
                }
            }
            else
            {
                // If parsing fails, prevTime stays at DateTime.MinValue, so the difference far
                // exceeds 24 hours and the snapshot is sent.
                DateTime.TryParse(lastVaultSnapshotTimeResult.Value, out var prevTime);
                if (DateTime.UtcNow.Subtract(prevTime).TotalHours >= 24.0)
                {
                    var result = await SendVaultSnapshotAsync();
                    if (result.IsSuccess)
                    {
                        VaultSnapshotDateUTC = DateTime.UtcNow.ToString("u");
                        PersistenceService.Persist(PersistenceKey.VaultSnapshotTimestamp, VaultSnapshotDateUTC);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the vault's items by their runtime type: logins, credit cards and notes. An item
        /// that matches none of the three types is not counted anywhere.
        /// </summary>
        private async Task<Result> SendVaultSnapshotAsync()
        {
            var getVaultItemsResult = VaultService.GetVaultItems();
            if (!getVaultItemsResult.IsSuccess)
            {
                // The typed failure is handed back unchanged as the Result.
                return getVaultItemsResult;
            }

            var vaultItems = getVaultItemsResult.Value;
            var passwordCount = vaultItems.Count((o) => o is LoginItem);
            var creditCardCount = vaultItems.Count((o) => o is CreditCardItem);
            var noteCount = vaultItems.Count((o) => o is NoteItem);
            return await HivemindService.TrackVaultSnapshotAsync(
                            passwordCount, 
                            creditCardCount, 
                            noteCount
                        );
        }

        
        #endregion


        /// <summary>
        /// This is the number of operations per GET or DELETE batch request.
        /// </summary>
        private readonly int MAX_BATCH_SIZE = 10;
        private readonly int MAX_BATCH_SIZE_POST = 5;
        /// <summary>
        /// This is the delay between the end of a pass and the next timed pass.
        /// </summary>
        private readonly TimeSpan SYNC_INTERVAL = TimeSpan.FromMinutes(3);
        /// <summary>
        /// StartSyncTimer replaces this source each time. Cancelling it stops the delayed sync that
        /// is still pending.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// This caches LastSynced in local time; null means the value has not been loaded yet.
        /// </summary>
        private DateTime? _lastSynced;
        /// <summary>
        /// The constructor writes this field directly, so no status event fires during
        /// construction.
        /// </summary>
        private SyncStatus _syncStatus;

        /// <summary>
        /// The event is raised only when the status really changes, and it carries the current
        /// LastSynced value.
        /// </summary>
        public event EventHandler<SyncStatusChangedEventArgs> SyncStatusChanged;
        private IVaultInternal VaultService { get; }

        private IApiClientService ApiClientService { get; }

        private IVaultItemService VaultItemService { get; }

        private ILoggerService LoggerService { get; }

        private IHivemindService HivemindService { get; }

        private IPersistenceService PersistenceService { get; }

        private IAchievementService AchievementService { get; }

        private IAutoUpdateService AutoUpdateService { get; }

        private IAccountInfoInternal AccountInfoService { get; }

        private IHostResolverSyncService HostResolverSyncService { get; }

        public bool IsSyncEnabled { get; private set; }

        /// <summary>
        /// The value is loaded from the vault store on first read. While the vault is locked the
        /// getter returns null and caches nothing, so the first read after an unlock loads the
        /// stored date.
        /// </summary>
        public DateTime? LastSynced
        {
            get
            {
                if (_lastSynced == null)
                {
                    if (VaultService.GetVaultStatus() == VaultStatus.Locked)
                    {
                        return null;
                    }
                    var lastSyncedResult = VaultService.GetLastSyncDate();
                    if (!lastSyncedResult.IsSuccess)
                    {
                        return null;
                    }

                    // The date is stored in local time to match DateTime.Now, which a successful
                    // pass writes into the cache.
                    _lastSynced = lastSyncedResult.Value.ToLocalTime();
                }

               return _lastSynced.Value;
            }
        }

        public SyncStatus SyncStatus
        {
            get => _syncStatus;
            private set
            {
                // Setting the same status again raises no event. The event arguments read the
                // LastSynced getter, and that may query VaultService.
                if (_syncStatus != value)
                {
                    _syncStatus = value;
                    SyncStatusChanged?.Invoke(this, new SyncStatusChangedEventArgs(value, LastSynced));
                }
            }

          
        }

        /// <summary>
        /// The handlers are attached before the initial status is worked out. The status reads
        /// LastSynced, so a vault that is locked at construction starts as NotSynced.
        /// </summary>
        public SyncService(IVaultInternal vaultService,
            IApiClientService apiClientService,
            IVaultItemService vaultItemService,
            IPersistenceService persistenceService,
            ILoggerService loggerService,
            IHivemindService hivemindService,
            IAchievementService achievementService,
            IAutoUpdateService autoUpdateService,
            IAccountInfoInternal accountInfoService,
            IHostResolverSyncService hostResolverSyncService
        )
        {
            VaultService = vaultService;
            ApiClientService = apiClientService;
            VaultItemService = vaultItemService;
            PersistenceService = persistenceService;
            LoggerService = loggerService;
            HivemindService = hivemindService;
            AchievementService = achievementService;
            AutoUpdateService = autoUpdateService;
            AccountInfoService = accountInfoService;
            HostResolverSyncService = hostResolverSyncService;

            VaultService.VaultContentsChanged += VaultService_VaultContentsChanged;
            VaultService.VaultLocked += VaultService_VaultLocked;
            VaultService.VaultUnlocked += VaultService_VaultUnlocked;

            _syncStatus = LastSynced.HasValue ? SyncStatus.Success : SyncStatus.NotSynced;
            IsSyncEnabled = true;
        }

        /// <summary>
        /// Waits one second on the thread pool and then runs a pass. The handler returns at once,
        /// and the pass's Result is not looked at.
        /// </summary>
        private void VaultService_VaultUnlocked(object sender, EventArgs e)
        {
            Task.Run(async () => 
            {
                await Task.Delay(1000);
                await SyncWithServerAsync();
            });
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
           
            // Stops the pending timed pass while the vault is locked. Any pass that starts anyway
            // returns Locked.
            CancelSyncTimer();
        }

       


        /// <summary>
        /// The continuation runs only if the delay finishes without being cancelled. A cancelled
        /// token leaves the delay task Canceled, and OnlyOnRanToCompletion then skips the sync.
        /// </summary>
        private void StartSyncTimer() 
        {
            LoggerService.Log("SyncService: Starting sync timer");
            _cancellationTokenSource = new CancellationTokenSource();
            Task.Delay(SYNC_INTERVAL, _cancellationTokenSource.Token).
                ContinueWith(async t =>
                {
                    await SyncWithServerAsync();
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Before the first StartSyncTimer the field is null and this call does nothing. The source
        /// is cancelled but kept in the field.
        /// </summary>
        private void CancelSyncTimer()
        {
            if (_cancellationTokenSource != null)
            {
                LoggerService.Log("SyncService: Cancelling sync timer");
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// This is called once per full pass, so the next timed pass comes three minutes after the
        /// last one finished. A pass that returns Locked or AlreadySyncing, or that throws, does
        /// not restart the timer.
        /// </summary>
        private void ResetSyncTimer()
        {
            CancelSyncTimer();
            StartSyncTimer();
        }

        /// <summary>
        /// If a pass is already running, this call gets AlreadySyncing, and the change goes out
        /// with a later pass.
        /// </summary>
        private async void VaultService_VaultContentsChanged(object sender, EventArgs e)
        {
            await SyncWithServerAsync();
        }

        /// <summary>
        /// Runs one full sync pass. Local pushes and pending deletions go out before anything is
        /// pulled, so the server lists fetched afterwards already reflect this device's changes.
        /// Returns AlreadySyncing or Locked without touching SyncStatus. Any step's error gives
        /// CompletedWithError and an Unknown failure, but the remaining steps still run.
        /// </summary>
        public async Task<Result> SyncWithServerAsync()
        {
            // This guard only covers callers that reach it after SyncStatus has been set to
            // Syncing below. The status is set after the awaits-free checks, so two calls
            // entering at the same moment can both pass.
            if (SyncStatus == SyncStatus.Syncing)
            {
                LoggerService.Log("SyncService: attempt to sync while sync already in progress");
                return Result.Failure(ErrorType.AlreadySyncing);
            }

            // These jobs run alongside the sync and are awaited only at the end. Their results are
            // not checked, but an exception from one of them surfaces from the WhenAll that awaits
            // them.
            var nonSyncTasks = new List<Task>();

            // These date checks run before the lock check. They can therefore start jobs even when
            // the pass then returns Locked, and on that path the jobs are not awaited.
            if (DateTime.UtcNow.Subtract(AutoUpdateService.LastChecked) > TimeSpan.FromDays(1))
            {
                nonSyncTasks.Add(AutoUpdateService.CheckForUpdateAsync());
            }

            if (DateTime.UtcNow.Subtract(HostResolverSyncService.LastCheckedDomains) > TimeSpan.FromDays(2))
            {
                nonSyncTasks.Add(HostResolverSyncService.SyncDomainsAsync());
            }

            if (DateTime.UtcNow.Subtract(HostResolverSyncService.LastCheckedSuffixList) > TimeSpan.FromDays(7))
            {
                nonSyncTasks.Add(HostResolverSyncService.UpdateSuffixListAsync());
            }

            if (VaultService.GetVaultStatus() == VaultStatus.Locked)
            {
                LoggerService.Log("SyncService: attempt to sync while vault locked");
                return Result.Failure(ErrorType.Locked);
            }

            // Achievements and the snapshot are started only once the vault is known to be
            // unlocked.
            nonSyncTasks.Add(AchievementService.SyncAchievementsAsync());


            nonSyncTasks.Add(UpdateVaultSnapshotAsync());

            

            try
            {
                SyncStatus = SyncStatus.Syncing;

                // A failure to get payment info is ignored and is not counted among the pass's
                // errors.
                var getPaymentInfoResult = await ApiClientService.GetPaymentInfoAsync();
                if (getPaymentInfoResult.IsSuccess)
                {
                    AccountInfoService.SetPaymentInfo(getPaymentInfoResult.Value);
                }


                var errors = new List<Error>();
                var vaultItemTasks = new List<Task<Result>>();

                // Pushes and queued deletions run at the same time, and both finish before
                // anything is pulled.
                vaultItemTasks.Add(PushNewVaultItemsAsync());
                vaultItemTasks.Add(DeletePendingVaultItemsAsync());

                foreach (var result in await Task.WhenAll(vaultItemTasks))
                {
                    if (!result.IsSuccess)
                    {
                        LoggerService.Log($"SyncService: error while syncing, {result.Error}", LogLevel.Error);
                        errors.Add(result.Error);
                    }
                }
                
                // The vault list is refreshed before it is read back, so vaults inserted here are
                // included in the per-vault loop.
                var updateVaultResult = await UpdateVaultsAsync();
                if (!updateVaultResult.IsSuccess)
                {
                    errors.Add(updateVaultResult.Error);
                }

                var vaultResult = VaultService.GetVaults();
                if (!vaultResult.IsSuccess)
                {
                    LoggerService.Log($"SyncSerivce: error while syncing, {vaultResult.Error}", LogLevel.Error);
                    errors.Add(vaultResult.Error);
                }
                else
                {
                    // Vaults are handled one at a time. A failure for one vault is collected and
                    // the rest still run.
                    foreach (var vault in vaultResult.Value)
                    {
                        var updateItemsResult = await UpdateVaultItemsForVaultAsync(vault);
                        if (!updateItemsResult.IsSuccess)
                        {
                            errors.Add(updateItemsResult.Error);
                        }
                    }
                }


                // The timer is restarted on both the error path and the success path, before the
                // final status is set.
                ResetSyncTimer();
                if (errors.Count > 0)
                {
                    SyncStatus = SyncStatus.CompletedWithError;
                    await Task.WhenAll(nonSyncTasks);
                    return Result.Failure(ErrorType.Unknown);
                }

                // The sync date is stored only after a pass with no errors; CompletedWithError
                // leaves the earlier date in place.
                VaultService.UpdateSyncDate();
                // This must be assigned before the status changes, so that the Success event
                // carries the new time.
                _lastSynced = DateTime.Now;
                SyncStatus = SyncStatus.Success;
            }
            catch
            {
                // Keeps the status from staying at Syncing after an exception. Otherwise every
                // later call would return AlreadySyncing.
                SyncStatus = SyncStatus.CompletedWithError;
                // The original exception is rethrown. On this path the upkeep jobs are not awaited
                // and the timer is not restarted.
                throw;
            }

            LoggerService.Log("SyncService: Successfully synced");
            // By this point the Success status has already been raised. An exception from an
            // upkeep job thrown here still reaches the caller.
            await Task.WhenAll(nonSyncTasks);
            return Result.Success();
        }
    }
}
