using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Windows;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Client.VaultItemDetail;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public abstract class VaultItemDetailPageBase : Page
    {
        protected bool DateFilledHasBeenUpdated = false;
        public abstract void AddNewVaultItem();
        /// <summary>
        /// Should be used when saving a new Vault Item
        /// </summary>
        protected abstract void SaveItem();

        private VaultItemDetailViewModelBase ViewModel => DataContext as VaultItemDetailViewModelBase;
        /// <summary>
        /// Actions that need to occur after the item has been loaded. Use Context.AfterLoadedActions.Enqueue(action) to add items to the queue.
        /// </summary>
        protected Queue<Action> AfterLoadedActions = new Queue<Action>();

        protected VaultItemDetailPageBase()
        {
            Loaded += VaultItemDetailPageBase_Loaded;
            Unloaded += VaultItemDetailPageBase_Unloaded;
        }

        /// <summary>
        /// Checks if there are unsaved changes to the current vault item, displays a prompt asking to save if there are.
        /// </summary>
        /// <param name="dialogShown">True if the save changes dialog was displayed, false if not</param>
        /// <returns>True if the save changes dialog was closed without a choice, otherwise false</returns>
        public bool CheckForUnsavedChanges(out bool dialogShown)
        {
            // Only edit mode with pending changes triggers the prompt; otherwise nothing was
            // cancelled, so callers may proceed.
            if (!ViewModel.EditMode || !ViewModel.HasUnsavedChanges)
            {
                dialogShown = false;
                return false;
            }

            // Owner ties the modal dialog to this page's window so it centres over it and blocks
            // input there until closed.
            var saveChangesDialog = new SaveChangesDialogWindow(ViewModel.VaultItem, new VaultItemType(ViewModel.ItemType))
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(this)
            };
            saveChangesDialog.ShowDialog();
            dialogShown = true;

            // SaveChanges is a nullable choice: true saves, false discards, and null means the
            // dialog was closed without choosing.
            if (saveChangesDialog.SaveChanges == true)
            {
                SaveItem();
            }

            // True tells the caller the user backed out, so navigation away should be abandoned.
            return saveChangesDialog.SaveChanges == null;
        }

        /// <summary>
        /// Checks if there are unsaved changes to the current vault item, displays a prompt asking to save if there are.
        /// </summary>
        /// <returns>True if the save changes dialog was closed without a choice, otherwise false</returns>
        public bool CheckForUnsavedChanges()
        {
            return CheckForUnsavedChanges(out _);
        }

        /// <summary>
        /// Displays the share item window
        /// </summary>
        protected void ShowShareDialog()
        {
            var dialog = new ShareItemWindow(ViewModel.CreateShareableItem(), ViewModel.VaultItem)
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Displays the vault item.
        /// </summary>
        /// <param name="vaultItem">The vault item to display</param>
        public void ShowVaultItem(VaultItem vaultItem, bool IsDateFilledUpdate)
        {
            // The flag survives only date-filled refreshes of the same item; any other display
            // starts it over as false.
            if (!IsDateFilledUpdate)
            {
                DateFilledHasBeenUpdated = false;
            }
            ViewModel.ShowVaultItem(vaultItem);
        }

        #region Event Handlers
        private void VaultItemDetailPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadCommand.Execute(null);
            // Queued actions run after LoadCommand so they see the loaded item; each runs once,
            // and actions queued during the loop also run.
            while (AfterLoadedActions.Count > 0)
            {
                AfterLoadedActions.Dequeue().Invoke();
            }
        }

        private void VaultItemDetailPageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unload pairs with the load in the Loaded handler, so the view model sees one unload
            // per page load.
            ViewModel.UnloadCommand.Execute(null);
        }
        #endregion
    }
}
