/*
 * Declares the contract a view layer uses to reach its view models by property. Every member is a
 * read-only getter returning one view model for a window, page, popup, banner or notification. The
 * one exception is Services, which exposes the shared service catalogue. Several view model types
 * share a short name across the Client, Extension, Popup and Widget namespaces. For that reason
 * each property spells out the fully qualified type, and the property name carries a prefix that
 * tells the sets apart. The interface fixes only the returned types, not whether a getter builds a
 * new object or hands back a kept one.
 */
using ObroRia.Services;

namespace ObroRia.ViewModels
{
    /// <summary>
    /// Only getters are declared, so a consumer can read view models through this interface but can
    /// never replace them; how and when each one is built is left to the implementation.
    /// </summary>
    public interface IViewModelLocator
    {
        /// <summary>
        /// Services is the only member whose type is a service contract rather than a view model;
        /// its type comes from the ObroRia.Services namespace imported above.
        /// </summary>
        IServiceCatalogue Services { get; }

        //Client Windows
        ObroRia.ViewModels.Client.ClientWindowViewModel ClientWindowViewModel { get; }

        //Client Window Pages
        #region Client Windows
        ObroRia.ViewModels.Extension.MainWindowViewModel ExtensionWindowViewModel { get; }
        /// <summary>
        /// The widget window's view model is grouped with the client windows, while the widget's
        /// page view model, WidgetMainPageViewModel, is declared near the end of the interface.
        /// </summary>
        ObroRia.ViewModels.Widget.WidgetWindowViewModel WidgetWindowViewModel { get; }
        /// <summary>
        /// This is the window-level view model; the add-device pages it hosts are declared
        /// separately in the Add New Device region.
        /// </summary>
        ObroRia.ViewModels.Client.AddNewDeviceWindowViewModel AddNewDeviceWindowViewModel { get; }
        /// <summary>
        /// ExportWindowViewModel is in ObroRia.ViewModels.Client and is a different type from the
        /// Settings.Export view models declared further down.
        /// </summary>
        ObroRia.ViewModels.Client.ExportWindowViewModel ExportWindowViewModel { get; }
        #endregion

        //Client Pages
        #region Client Pages
        ObroRia.ViewModels.Client.CreateAccountViewModel ClientCreateAccountViewModel { get; }
        /// <summary>
        /// A HomePageViewModel also exists in ObroRia.ViewModels.Extension, returned by
        /// ExtensionHomePageViewModel.
        /// </summary>
        ObroRia.ViewModels.Client.HomePageViewModel ClientHomePageViewModel { get; }
        ObroRia.ViewModels.Client.LoginViewModel ClientLoginViewModel { get; }
        ObroRia.ViewModels.Client.SoftLoginViewModel ClientSoftLoginViewModel { get; }
        ObroRia.ViewModels.Client.MenuViewModel ClientMenuViewModel { get; }
        ObroRia.ViewModels.Client.SettingsMenuViewModel ClientSettingsMenuViewModel { get; }
        ObroRia.ViewModels.Client.UnlockVaultViewModel ClientUnlockVaultViewModel { get; }
        /// <summary>
        /// ObroRia.ViewModels.Extension has its own VaultItemListViewModel, returned by
        /// ExtensionVaultItemListViewModel.
        /// </summary>
        ObroRia.ViewModels.Client.VaultItemListViewModel ClientVaultItemListViewModel { get; }
        #endregion

        //Onboarding
        #region Onboarding
        ObroRia.ViewModels.Client.Onboarding.AddExtensionViewModel ClientAddExtensionViewModel { get; }
        ObroRia.ViewModels.Client.Onboarding.OnboardingSuccessViewModel ClientOnboardingSuccessViewModel { get; }
        ObroRia.ViewModels.Client.Onboarding.OnboardingImportViewModel ClientOnboardingImportViewModel { get; }
        ObroRia.ViewModels.Client.Onboarding.OnboardingBackupKitViewModel ClientOnboardingBackupKitViewModel { get; }
        #endregion

        //Change Password
        #region Change Password
        ObroRia.ViewModels.Client.ChangePasswordConfirmOldPasswordViewModel ClientConfirmOldPasswordViewModel { get; }
        ObroRia.ViewModels.Client.ChangePasswordViewModel ClientChangePasswordViewModel { get; }
        ObroRia.ViewModels.Client.ChangePasswordSuccessViewModel ClientChangePasswordSuccessViewModel { get; }
        #endregion

        #region Login
        ObroRia.ViewModels.Client.LandingPageViewModel ClientLandingPageViewModel { get; }
        /// <summary>
        /// Although this sits in the first Login region, its type is declared in the
        /// ObroRia.ViewModels.Client.Login namespace, like the members of the second Login region
        /// below.
        /// </summary>
        ObroRia.ViewModels.Client.Login.EnterNewDeviceKeyViewModel ClientEnterNewDeviceKeyViewModel { get; }
        #endregion

        //Shared
        #region Shared
        ObroRia.ViewModels.Shared.PasswordGeneratorViewModel ClientPasswordGeneratorViewModel { get; }
        #endregion

        //Add New Device
        #region Add New Device
        ObroRia.ViewModels.Client.AddNewDevice.AddNewDeviceLandingViewModel ClientAddNewDeviceLandingViewModel {  get; }
        ObroRia.ViewModels.Client.AddNewDevice.AddNewDeviceCameraViewModel ClientAddNewDeviceCameraViewModel {  get; }
        ObroRia.ViewModels.Client.AddNewDevice.AddNewDeviceManualViewModel ClientAddNewDeviceManualViewModel {  get; }
        #endregion


        #region Login
        //LOGIN
        ObroRia.ViewModels.Client.Login.SelectDeviceViewModel ClientSelectDeviceViewModel { get;  }
        /// <summary>
        /// This is the second region named Login; regions only group lines in the editor, so
        /// splitting Login across two regions has no effect at compile time.
        /// </summary>
        ObroRia.ViewModels.Client.Login.NewDeviceKeyScanViewModel ClientNewDeviceKeyScanViewModel { get; }
        ObroRia.ViewModels.Client.Login.QRChompViewModel ClientQRChompViewModel { get; }
        #endregion

        //Achievements
        #region Achievements
        ObroRia.ViewModels.Client.Achievements.AchievementViewModel ClientAchievementsListViewModel { get; }
        /// <summary>
        /// The property above is named ClientAchievementsListViewModel but returns
        /// AchievementViewModel, so search by the type name, not the property name, to find its
        /// class.
        /// </summary>
        ObroRia.ViewModels.Client.Achievements.AchievementPlayerViewModel ClientAchievementPlayerViewModel { get; }
        #endregion


        #region Settings

        #region Export
        /// <summary>
        /// The three Settings.Export view models sit inside a nested region within the Settings
        /// region, which is itself one of two regions named Settings.
        /// </summary>
        ObroRia.ViewModels.Client.Settings.Export.ExportConfirmPasswordViewModel ClientExportConfirmPasswordViewModel { get; }
        ObroRia.ViewModels.Client.Settings.Export.ExportViewModel ClientExportViewModel { get; }
        ObroRia.ViewModels.Client.Settings.Export.ExportSuccessViewModel ClientExportSuccessViewModel { get; }
        /// <summary>
        /// ChangeEmailViewModel sits under the Export region but is declared in
        /// ObroRia.ViewModels.Client, not in Settings.Export.
        /// </summary>
        ObroRia.ViewModels.Client.ChangeEmailViewModel ClientChangeEmailViewModel { get; }
        #endregion

        #endregion
        // Vault Item Detail
        #region Vault Item Detail
        ObroRia.ViewModels.Client.VaultItemDetail.LoginItemDetailViewModel ClientLoginItemDetailViewModel { get; }
        ObroRia.ViewModels.Client.VaultItemDetail.NoteItemDetailViewModel ClientNoteItemDetailViewModel { get; }
        ObroRia.ViewModels.Client.VaultItemDetail.CreditCardItemDetailViewModel ClientCreditCardItemDetailViewModel { get; }
        ObroRia.ViewModels.Client.VaultItemDetail.PartialItemDetailViewModel ClientPartialItemDetailViewModel { get; }
        #endregion

        #region Settings
        /// <summary>
        /// This is the second Settings region; its view models live in
        /// ObroRia.ViewModels.Client.Settings rather than in the Export sub-namespace.
        /// </summary>
        ObroRia.ViewModels.Client.Settings.SettingsAccountViewModel ClientSettingsAccountViewModel { get; }
        ObroRia.ViewModels.Client.Settings.SettingsGeneralViewModel ClientSettingsGeneralViewModel { get; }
        #endregion

        #region Banners
        /// <summary>
        /// Both banner view models are declared directly in ObroRia.ViewModels.Client, with no
        /// banner-specific namespace.
        /// </summary>
        ObroRia.ViewModels.Client.PromoBannerViewModel ClientPromoBannerViewModel { get; }
        ObroRia.ViewModels.Client.AchievementBannerViewModel ClientAchievementBannerViewModel { get; }
        #endregion

        #region Social Share
        ObroRia.ViewModels.Client.SocialShareViewModel ClientSocialShareViewModel { get; }
        #endregion

        //Popup
        #region Popup Windows
        ObroRia.ViewModels.Popup.UnlockVaultViewModel PopupUnlockVaultViewModel { get; }
        /// <summary>
        /// Popup view models live in ObroRia.ViewModels.Popup. PopupUnlockVaultViewModel and
        /// ClientUnlockVaultViewModel share a short type name but are different types, so always
        /// use the fully qualified name here.
        /// </summary>
        ObroRia.ViewModels.Popup.ConfirmDeleteViewModel PopupConfirmDeleteViewModel { get; }
        /// <summary>
        /// This is the popup used when more than one item is being deleted, alongside the
        /// single-item PopupConfirmDeleteViewModel.
        /// </summary>
        ObroRia.ViewModels.Popup.ConfirmMultiDeleteViewModel PopupConfirmMultiDeleteViewModel { get; }
        ObroRia.ViewModels.Popup.SaveChangesViewModel PopupSaveChangesViewModel { get; }
        #endregion

        /// <summary>
        /// Unlike its neighbours, this property has no Client prefix and sits outside any region,
        /// although its type is in ObroRia.ViewModels.Client.
        /// </summary>
        ObroRia.ViewModels.Client.ShareItemViewModel ShareItemViewModel { get; }

        //Extension Pop-Up
        #region Extension Windows
        // Vault Item Detail
        ObroRia.ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel ExtensionLoginItemDetailViewModel { get; }
        /// <summary>
        /// These extension detail types share short names with the client ones in
        /// ObroRia.ViewModels.Client.VaultItemDetail. The Extension or Client prefix on the
        /// property name keeps the two sets apart.
        /// </summary>
        ObroRia.ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel ExtensionNoteItemDetailViewModel { get; }
        ObroRia.ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel ExtensionCreditCardItemDetailViewModel { get; }
        ObroRia.ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel ExtensionPartialItemDetailViewModel { get; }

        ObroRia.ViewModels.Extension.HomePageViewModel ExtensionHomePageViewModel { get; }
        /// <summary>
        /// ObroRia.ViewModels.Widget also declares a MainPageViewModel, returned by
        /// WidgetMainPageViewModel; the prefix on the property name tells the two apart.
        /// </summary>
        ObroRia.ViewModels.Extension.MainPageViewModel ExtensionMainPageViewModel { get; }
        ObroRia.ViewModels.Extension.RememberLoginViewModel ExtensionRememberLoginViewModel { get; }
        ObroRia.ViewModels.Extension.SearchResultsViewModel ExtensionSearchResultsViewModel { get; }
        ObroRia.ViewModels.Extension.UpdateLoginViewModel ExtensionUpdateLoginViewModel { get; }
        ObroRia.ViewModels.Extension.VaultItemListViewModel ExtensionVaultItemListViewModel { get; }
        #endregion

        /// <summary>
        /// This returns the same type as ClientPasswordGeneratorViewModel. Having two properties
        /// lets an implementation give the client and the extension different instances, but
        /// nothing here requires them to differ.
        /// </summary>
        ObroRia.ViewModels.Shared.PasswordGeneratorViewModel ExtensionPasswordGeneratorViewModel { get; }

        //Notifications
        ObroRia.ViewModels.Notifications.AchievementNotificationViewModel AchievementNotificationViewModel { get; }
        /// <summary>
        /// The notification view models come from ObroRia.ViewModels.Notifications, and their
        /// properties carry no Client or Extension prefix.
        /// </summary>
        ObroRia.ViewModels.Notifications.MultiAchievementNotificationViewModel MultiAchievementNotificationViewModel { get; }

        //Widget Window
        ObroRia.ViewModels.Widget.MainPageViewModel WidgetMainPageViewModel { get; }

        //Shared Views
        ObroRia.ViewModels.Shared.SyncFooterViewModel SyncFooterViewModel { get; }

        //QR Code
        ObroRia.ViewModels.Windows.QRScanWindowViewModel WindowQRScanWindowViewModel { get; }
    }
}
