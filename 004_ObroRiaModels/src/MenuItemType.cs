/*
 * Menu entries and actions. Each alias equals its target, so SettingsGeneral == General and a
 * switch can't list both names as separate cases.
 */
namespace ObroRia.Models
{
    public enum MenuItemType
    {
        AllItems,
        Favorites,
        Logins,
        SecureNotes,
        CreditCards,
        Autofills,
        Trash,
        PasswordGenerator,
        SecurityRating,
        Lock,
        Settings,
        General,
        Security,
        Account,
        Achievements,
        SelectAll,
        Restore,
        DeletePermanently,
        NewLogin,
        NewNote,
        NewCreditCard,
        SearchResults,
        // The settings sections and the new-item kinds also go by these names.
        SettingsGeneral = General,
        SettingsSecurity = Security,
        SettingsAccount = Account,
        /// <summary>
        /// NewCreditCard, and so CreditCard, is 20, which differs from CreditCards at 4.
        /// </summary>
        CreditCard = NewCreditCard,
        SecureNote = NewNote
    }
}
