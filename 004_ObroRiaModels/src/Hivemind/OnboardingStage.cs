namespace ObroRia.Models.Hivemind
{
    /// <summary>Names of the onboarding stages reported to Hivemind.</summary>
    public static class OnboardingStage
    {
        public const string AddExtensions = "add_extensions";
        public const string ImportLogins = "import_logins";
        public const string OnboardingComplete = "onboarding_complete";
        public const string PrepareBackupKit = "prepare_backup_kit";
        public const string StoreBackupKit = "store_backup_kit";
        public const string WriteDownBackupKit = "write_down_backup_kit";
    }
}
