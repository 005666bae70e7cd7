/*
 * Gives the command names exchanged with the browser extension as string constants. The server
 * compares the command returned by ExtensionController.HandleMessage against Ready,
 * ExtensionClicked and FieldClicked. Those values decide when queued messages are flushed and
 * which connection later outgoing messages use.
 */
namespace ObroRia.App.WebExtension {
    static class ExtensionCommand {
        public static readonly string ExtensionClicked = "extensionClicked";
        public static readonly string FieldClicked = "fieldClicked";
        public static readonly string UpdateVaultItem = "updateVaultItem";
        public static readonly string AddException = "addException";
        public static readonly string GetExceptions = "getExceptions";
        public static readonly string GetWeights = "getWeights";
        public static readonly string ShowClient = "showClient";
        public static readonly string Ready = "ready";
        public static readonly string GetAppStatus = "getAppStatus";
        public static readonly string GetLoginToken = "getLoginToken";
        public static readonly string OpenAndFillVaultItem = "openAndFillVaultItem";
        public static readonly string FillVaultItem = "fillVaultItem";
        public static readonly string FillPassword = "fillPassword";
    }
}
