/*
 * Maintains the results of one active vault search and keeps them current as vault items change,
 * passing each relevant change on through its own VaultItemChanged event. SetQuery runs the search
 * and records the matching ids. Add, remove and update notifications are then checked against the
 * stored query and that id set, and only changes that affect the visible results are raised.
 * Logout, soft logout and vault lock empty the results, and all event handling runs on the thread
 * that built the instance.
 */
using ObroRia.Common;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ObroRia.Services.NetFramework
{
    public class VaultItemInteractor : IVaultItemInteractor
    {
        public event EventHandler<VaultItemChangedEventArgs> VaultItemChanged;
        private IVaultService VaultService { get; set; }
        private ISearchService SearchService { get; set; }
        private IAuthenticationService AuthService { get; set; }
        /// <summary>
        /// TryAddItem and TryUpdateItem score incoming items against these arguments, so they must
        /// stay in step with ResultSet.
        /// </summary>
        private (string query, VaultItemType type, bool trashed) SearchArgs { get; set; }
        /// <summary>
        /// Holds the Uuids of the items now in the results and decides whether a removed or updated
        /// item was visible.
        /// </summary>
        private ISet<string> ResultSet { get; set; }
        private int MainThreadId { get; }
        private SynchronizationContext MainThreadContext { get; }

        public VaultItemInteractor(IVaultService vaultService, ISearchService searchService, IAuthenticationService authService)
        {
            // The constructor must run on the thread that should receive events, since its thread
            // id and SynchronizationContext are captured here.
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            MainThreadContext = SynchronizationContext.Current;

            VaultService = vaultService;
            SearchService = searchService;
            AuthService = authService;

            VaultService.VaultItemChanged += VaultService_VaultItemChanged;
            VaultService.VaultLocked += VaultService_VaultLocked;
            AuthService.LoggedOut += AuthService_LoggedOut;
            AuthService.SoftLoggedOut += AuthService_SoftLoggedOut;

            ResultSet = new HashSet<string>();
        }

        /// <inheritdoc />
        public List<RankedVaultItem> SetQuery(string query, VaultItemType type = null, bool trashed = false)
        {
            // The new results are returned directly and no VaultItemChanged event is raised; a
            // failed search gives an empty list and an empty ResultSet.
            ResultSet.Clear();

            SearchArgs = (query, type, trashed);
            var results = GetResults();

            foreach (var r in results)
            {
                ResultSet.Add(r.Item.Uuid);
            }

            return results;
        }

        /// <inheritdoc />
        public void Clear()
        {
            // Unlike SetQuery, clearing notifies subscribers through a RemoveAll event.
            SearchArgs = (null, null, false);
            RemoveAll();
        }

        private List<RankedVaultItem> GetResults()
        {
            var result = SearchService.Search(SearchArgs.query, SearchArgs.type, SearchArgs.trashed);

            if (!result.IsSuccess)
            {
				return new List<RankedVaultItem>();
            }

            return result.Value;
        }

        private void AuthService_LoggedOut(object sender, EventArgs e)
        {
            RunOnMainThread(RemoveAll);
        }

        private void AuthService_SoftLoggedOut(object sender, EventArgs e)
        {
            RunOnMainThread(RemoveAll);
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            RunOnMainThread(RemoveAll);
        }

        private void VaultService_VaultItemChanged(object sender, VaultItemChangedEventArgs e)
        {
            RunOnMainThread(() =>
            {
                switch (e.Type)
                {
                    case VaultItemChangeType.Add:
                        TryAddItem(e.Item);
                        break;
                    case VaultItemChangeType.Remove:
                        TryRemoveItem(e.Item);
                        break;
                    case VaultItemChangeType.Update:
                        TryUpdateItem(e.OldItem, e.Item);
                        break;
                    case VaultItemChangeType.Refresh:
                        // Refresh is forwarded whatever the current query is, and ResultSet is
                        // left untouched.
                        VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Refresh());
                            break;
                }
            });
        }

        private void TryAddItem(VaultItem v)
        {
            // A Matches score above zero counts as a match; an added item scoring 0 is dropped
            // with no event.
            if (v != null && SearchService.Matches(v, SearchArgs.query, SearchArgs.type, SearchArgs.trashed) > 0)
            {
                AddItem(v);
            }
        }

        private void TryRemoveItem(VaultItem v)
        {
            if (v != null && ResultSet.Contains(v.Uuid))
            {
                RemoveItem(v);
            }
        }

        private void TryUpdateItem(VaultItem oldItem, VaultItem newItem)
        {
            if (oldItem == null || newItem == null)
            {
                return;
            }
            // Whether the item was shown comes from ResultSet, and whether it will be shown comes
            // from rescoring. One shown that no longer matches is removed, one newly matching is
            // added, and if neither holds nothing is raised.
            var oldMatches = ResultSet.Contains(oldItem.Uuid);
            var newMatches = SearchService.Matches(newItem, SearchArgs.query, SearchArgs.type, SearchArgs.trashed) > 0;
            if (oldMatches && newMatches)
            {
                UpdateItem(oldItem, newItem);
            }
            else if (oldMatches && !newMatches)
            {
                RemoveItem(oldItem);
            }
            else if (newMatches && !oldMatches)
            {
                AddItem(newItem);
            }
        }

        private void AddItem(VaultItem v)
        {
            ResultSet.Add(v.Uuid);
            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.New(v));
        }

        private void RemoveItem(VaultItem v)
        {
            ResultSet.Remove(v.Uuid);
            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Remove(v));
        }

        private void UpdateItem(VaultItem oldItem, VaultItem newItem)
        {
            // Removing the old id before adding the new one keeps the set correct even when the
            // update changed the Uuid.
            ResultSet.Remove(oldItem.Uuid);
            ResultSet.Add(newItem.Uuid);
            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Update(oldItem, newItem));
        }

        private void RemoveAll()
        {
            ResultSet.Clear();
            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.RemoveAll());
        }

        private void RunOnMainThread(Action action)
        {
            // On the main thread the action runs at once; from any other thread it is posted and
            // runs after this handler has returned.
            if (Thread.CurrentThread.ManagedThreadId == MainThreadId)
            {
                action.Invoke();
            }
            else
            {
                MainThreadContext.Post((obj) => { action.Invoke(); }, null);
            }
        }
    }
}
