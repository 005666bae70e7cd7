using System;

namespace ObroRia.Common
{
    /// <summary>A diagnostic event sent to the server; the constants are the event names.</summary>
    public class ClientEvent
    {
        public const string BannerSaleClick = "banner_sale_click";
        public const string BannerSaleView = "banner_sale_view";
        public const string BrowserCodesignFailed = "browser_codesign_failed";
        public const string CertificateParseFailed = "certificate_parse_failed";
        public const string DatabaseError = "database_error";
        public const string LoginAfterSoftLogout = "login_after_soft_logout";
        public const string LoginAfterSoftLogoutFailure = "login_after_soft_logout_failure";
        public const string MigrateNewDeviceKey = "migrate_new_device_key";
        public const string ProxyPortError = "proxy_port_error";
        public const string TleFailed = "tle_failed";
        public const string UnobservedTaskException = "unobserved_task_exception";
        public const string VaultUnlock = "vault_unlock";
        public const string VaultUnlockExtension = "vault_unlock_extension";
        public const string VaultUnlockPopup = "vault_unlock_popup";
        public const string VaultUnlockWidget = "vault_unlock_widget";
        public const string WebsocketPortError = "websocket_port_error";

        public ClientEvent(string name, string body, string platform, string osVersion, string device, string architecture, Version appVersion, DateTime timestamp)
        {
            Name = name;
            Body = body;
            Platform = platform;
            OsVersion = osVersion;
            Device = device;
            Architecture = architecture;
            AppVersion = appVersion;
            Timestamp = timestamp;
        }

        public string Name { get; }
        public string Body { get; }
        public string Platform { get; }
        public string OsVersion { get; }
        public string Device { get; }
        public string Architecture { get; }
        public Version AppVersion { get; }
        public DateTime Timestamp { get; }
    }
}
