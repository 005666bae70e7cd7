namespace ObroRia.Models.Hivemind
{
    /// <summary>Names of the stages of receiving the new device key on a new device.</summary>
    public static class NewDeviceKeyStages
    {
        public const string SelectOtherDevice = "select_other_device";
        public const string PreScanQR = "pre_scan_qr";
        public const string ScanQR = "scan_qr";
        public const string EnterNewDeviceKeyManually = "enter_new_device_key_manually";
        public const string EnterNewDeviceKeyBackupKit = "enter_new_device_key_backup_kit";
    }
}
