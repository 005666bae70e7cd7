/*
 * Keeps a live set of search results in step with the vault and re-raises vault changes only as
 * they affect those results. SetQuery stores the query arguments, runs the search and records each
 * result's Uuid in ResultSet. Later item events from the vault service are rechecked against the
 * stored arguments and ResultSet membership, which then decide whether subscribers get an add,
 * remove, update or nothing. Vault lock, logout and soft logout all empty the results. Every
 * handler is marshalled onto the thread that constructed the instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObroRia.Common;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
	public class VaultItemInteractor : IVaultItemInteractor
	{
		public event EventHandler<VaultItemChangedEventArgs> VaultItemChanged;

		private IVaultService VaultService { get; set; }

		private ISearchService SearchService { get; set; }

		private IAuthenticationService AuthService { get; set; }

		private (string query, VaultItemType type, bool trashed) SearchArgs { get; set; }

		private ISet<string> ResultSet { get; set; }

		private int MainThreadId { get; }

		private SynchronizationContext MainThreadContext { get; }

		public VaultItemInteractor(
			IVaultService vaultService,
			ISearchService searchService,
			IAuthenticationService authService)
		{
			// The thread id and context are captured here, so the instance must be created on the
			// thread that subscribers expect events on.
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

		public List<RankedVaultItem> SetQuery(string query, VaultItemType type = null, bool trashed = false)
		{
			// Resetting the results here raises no RemoveAll event; callers get the fresh list as
			// the return value instead.
			ResultSet.Clear();
			SearchArgs = (query, type, trashed);

			var results = GetResults();
			foreach (var item in results)
			{
				ResultSet.Add(item.Item.Uuid);
			}

			return results;
		}

		public void Clear()
		{
			// With the arguments reset, later vault events are matched against an empty query, and
			// RemoveAll tells subscribers the list is now empty.
			SearchArgs = (null, null, false);
			RemoveAll();
		}

		private List<RankedVaultItem> GetResults()
		{
			var result = SearchService.Search(SearchArgs.query, SearchArgs.type, SearchArgs.trashed);
			// A failed search gives an empty list, so ResultSet stays empty after SetQuery.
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
					case VaultItemChangeType.NewItem:
						TryAddItem(e.Item);
						break;
					case VaultItemChangeType.RemoveItem:
						TryRemoveItem(e.Item);
						break;
					case VaultItemChangeType.UpdateItem:
					case VaultItemChangeType.UpdateQuietly:
						TryUpdateItem(e.OldItem, e.Item, e.Type == VaultItemChangeType.UpdateQuietly);
						break;
					case VaultItemChangeType.Refresh:
						VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Refresh());
						break;
					// A vault-level RemoveAll is ignored here; clearing is driven by the lock and
					// logout handlers.
					case VaultItemChangeType.RemoveAll:
						break;
					default:
						break;
				}
			});
		}

		private void TryAddItem(VaultItem v)
		{
			if (v == null)
			{
				return;
			}

			// Any positive score from Matches counts as a match.
			if (SearchService.Matches(v, SearchArgs.query, SearchArgs.type, SearchArgs.trashed) > 0)
			{
				AddItem(v);
			}
		}

		private void TryRemoveItem(VaultItem v)
		{
			if (v == null)
			{
				return;
			}

			// Items never shown in the results produce no Remove event.
			if (ResultSet.Contains(v.Uuid))
			{
				RemoveItem(v);
			}
		}

		private void TryUpdateItem(VaultItem oldItem, VaultItem newItem, bool quietUpdate = false)
		{
			if (oldItem == null || newItem == null)
			{
				return;
			}

			// Example: an item in the results that is renamed so it no longer matches gives
			// current true and newMatches false, so it is removed. If it neither was shown nor
			// matches, nothing is raised.
			var current = ResultSet.Contains(oldItem.Uuid);
			var newMatches = SearchService.Matches(newItem, SearchArgs.query, SearchArgs.type, SearchArgs.trashed) > 0;

			if (current && newMatches)
			{
				UpdateItem(oldItem, newItem, quietUpdate);
			}
			else if (current && !newMatches)
			{
				RemoveItem(oldItem);
			}
			else if (newMatches && !current)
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

		private void UpdateItem(VaultItem oldItem, VaultItem newItem, bool quietUpdate)
		{
			// Removing then adding covers a Uuid that differs between the two versions. If the
			// Uuid is the same, the set ends unchanged.
			ResultSet.Remove(oldItem.Uuid);
			ResultSet.Add(newItem.Uuid);

			if (quietUpdate)
			{
				VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.UpdateQuietly(oldItem, newItem));
			}
			else
			{
				VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Update(oldItem, newItem));
			}
		}

		private void RemoveAll()
		{
			ResultSet.Clear();

			VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.RemoveAll());
		}

		private void RunOnMainThread(Action action)
		{
			// On the main thread the action runs at once, so subscribers see the event before the
			// handler returns. From other threads it is queued through Post and runs later.
			if (Thread.CurrentThread.ManagedThreadId == MainThreadId)
			{
				action();
			}
			else
			{
				MainThreadContext.Post(obj => action(), null);
			}
		}
	}
}
