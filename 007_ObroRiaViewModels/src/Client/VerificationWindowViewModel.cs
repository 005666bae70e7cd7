using ObroRia.Models;
using ObroRia.Models.WebExtension;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The window that asks to pair a browser extension: the pending request and the vault state
    /// that decides whether the code or the unlock page is shown.
    /// </summary>
    public class VerificationWindowViewModel : ObroRiaViewModel
    {
        private IVaultService VaultService { get; }

        public ExtensionPairRequest PairRequest { get; set; }

        /// <summary>
        /// For XAML; IsVaultUnlocked needs the vault service of the other constructor.
        /// </summary>
        public VerificationWindowViewModel() : this(null)
        {
        }

        public VerificationWindowViewModel(IVaultService vaultService)
        {
            VaultService = vaultService;
        }

        public bool TokenMatches(string token)
        {
            return PairRequest != null && PairRequest.Token == token;
        }

        public bool IsVaultUnlocked()
        {
            return VaultService.GetVaultStatus() == VaultStatus.Unlocked;
        }
    }
}
