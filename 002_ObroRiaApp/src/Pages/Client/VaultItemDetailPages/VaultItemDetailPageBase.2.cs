/*
 * Abstract page base that requires each detail page to implement AddNewVaultItem.
 */
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public abstract class VaultItemDetailPageBase : Page
    {
        public abstract void AddNewVaultItem();
    }
}
