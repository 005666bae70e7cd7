using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.WebExtension;
using ObroRia.Services.Interfaces;

namespace ObroRia.App.WebExtension
{
    /// <summary>
    /// Hands each message of the browser extension to the code that handles it; requests are
    /// answered through the reply callback of the connection they came on. A message is a JSON
    /// object: "command" (an ExtensionCommand), "requestId" on a request, "position" (the browser
    /// window on screen) and "param" with the command's values: "query" (the page addresses,
    /// comma-separated), "x" and "y" (the mouse on screen), "topBar" (the height of the browser's
    /// bars), "browser", "type" (the vault item type of a clicked field); for updateVaultItem the
    /// login as {"metadata": ..., "content": ...}; for addException "host", "formType" and
    /// "exception".
    /// </summary>
    class ExtensionController
    {
        private App App { get; }
        private ExtensionCommandBuilder CommandBuilder { get; }
        private IVaultItemService VaultItemService { get; }
        private IVaultService VaultService { get; }
        private ISearchService SearchService { get; }
        private IApiClientService ApiService { get; }
        private ILoggerService Logger { get; }

        public ExtensionController(App app,
                                   ExtensionCommandBuilder commandBuilder,
                                   IVaultItemService vaultItemService,
                                   IVaultService vaultService,
                                   ISearchService searchService,
                                   IApiClientService apiService,
                                   ILoggerService logger)
        {
            App = app;
            CommandBuilder = commandBuilder;
            VaultItemService = vaultItemService;
            VaultService = vaultService;
            SearchService = searchService;
            ApiService = apiService;
            Logger = logger;
        }

        /// <summary>
        /// Handles one message and returns its command, or null when the message can't be read.
        /// Answers that need the server are sent later, from another thread.
        /// </summary>
        public string HandleMessage(string messageBody, Action<string> send)
        {
            Message message;
            JObject param;
            try
            {
                JObject json = JObject.Parse(messageBody);
                message = json.ToObject<Message>();
                param = json["param"] as JObject ?? new JObject();
            }
            catch (JsonException exception)
            {
                Logger.Log(exception);
                return null;
            }

            string command = message.Command;
            string requestId = message.RequestId;
            Logger.Log($"ExtensionController: {command}");

            if (ExtensionCommand.GetAppStatus.Equals(command))
            {
                send(CommandBuilder.CreateGetAppStatusResponse(VaultService.GetVaultStatus() != VaultStatus.Unlocked, requestId));
            }
            else if (ExtensionCommand.ExtensionClicked.Equals(command))
            {
                ShowExtensionUI(message, param);
            }
            else if (ExtensionCommand.FieldClicked.Equals(command))
            {
                ShowWidgetUI(message, param);
            }
            else if (ExtensionCommand.ShowClient.Equals(command))
            {
                App.ActivateThickClientWindow();
            }
            else if (ExtensionCommand.UpdateVaultItem.Equals(command))
            {
                SaveLogin(param);
            }
            else if (ExtensionCommand.GetLoginToken.Equals(command))
            {
                GetLoginToken(message, param, send);
            }
            else if (ExtensionCommand.GetWeights.Equals(command))
            {
                Task.Run(async () =>
                {
                    Result<object> result = await ApiService.GetWeightsAsync();
                    send(CommandBuilder.CreateGetWeightsResponse(result.IsSuccess ? result.Value : null, requestId));
                });
            }
            else if (ExtensionCommand.GetExceptions.Equals(command))
            {
                Task.Run(async () =>
                {
                    Result<object> result = await ApiService.GetExceptionsAsync();
                    send(CommandBuilder.CreateGetExceptionsResponse(result.IsSuccess ? result.Value : null, requestId));
                });
            }
            else if (ExtensionCommand.AddException.Equals(command))
            {
                Task.Run(async () =>
                {
                    Result result = await ApiService.AddExceptionAsync((string)param["host"], (string)param["formType"],
                        (param["exception"] as JObject)?.ToObject<Dictionary<string, object>>());
                    if (!result.IsSuccess)
                    {
                        Logger.Log($"ExtensionController: addException failed: {result.Error}");
                    }
                });
            }
            else if (!ExtensionCommand.Ready.Equals(command))
            {
                Logger.Log($"ExtensionController: unknown command {command}");
            }

            return command;
        }

        private static Point GetMouse(JObject param)
        {
            return new Point((double?)param["x"] ?? 0, (double?)param["y"] ?? 0);
        }

        /// <summary>
        /// The popup docks to the browser window when the message gives its position, else it
        /// opens at the mouse.
        /// </summary>
        private void ShowExtensionUI(Message message, JObject param)
        {
            string query = (string)param["query"];
            Position position = message.Position;
            if (position == null)
            {
                App.ShowExtensionUI(GetMouse(param), query);
                return;
            }

            App.ShowExtensionUI(new Rect(position.Left, position.Top, position.Width, position.Height),
                (double?)param["topBar"] ?? 0, GetMouse(param), query, (string)param["browser"]);
        }

        /// <summary>
        /// With a locked vault the popup asks for the master password first; the widget opens
        /// once the vault is unlocked.
        /// </summary>
        private void ShowWidgetUI(Message message, JObject param)
        {
            Point mouse = GetMouse(param);
            string query = (string)param["query"];
            VaultItemType type = new VaultItemType((string)param["type"] ?? VaultItemType.LoginItem.Value);

            if (VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                App.ShowWidgetUI(mouse, query, type);
                return;
            }

            App.UnlockActionQueued = () => App.ShowWidgetUI(mouse, query, type);
            ShowExtensionUI(message, param);
        }

        /// <summary>
        /// With a locked vault the token is sent once the user unlocks it in the popup; closing
        /// the popup instead answers "dismissed".
        /// </summary>
        private void GetLoginToken(Message message, JObject param, Action<string> send)
        {
            string requestId = message.RequestId;
            if (VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                Task.Run(() => SendLoginTokenAsync(requestId, send));
                return;
            }

            App.UnlockActionQueued = () => Task.Run(() => SendLoginTokenAsync(requestId, send));
            App.DismissActionQueued = () => send(CommandBuilder.CreateGetLoginTokenDismissResponse(requestId));
            ShowExtensionUI(message, param);
        }

        private async Task SendLoginTokenAsync(string requestId, Action<string> send)
        {
            Result<string> result = await ApiService.GetLoginTokenAsync();
            if (!result.IsSuccess && result.Error.SubType == ErrorSubType.Unauthorized)
            {
                send(CommandBuilder.CreateGetLoginTokenAuthFailedResponse(requestId));
                return;
            }

            send(CommandBuilder.CreateGetLoginTokenResponse(result.IsSuccess ? result.Value : null, requestId));
        }

        /// <summary>
        /// A login the extension saw submitted: offered as a new login when the vault holds none
        /// for its site and username, offered as an update when those it holds have another
        /// password, and dropped when one of them already has this password.
        /// </summary>
        private void SaveLogin(JObject param)
        {
            if (VaultService.GetVaultStatus() != VaultStatus.Unlocked)
            {
                Logger.Log("ExtensionController: vault locked, login not saved");
                return;
            }

            // As the app's other new items, the login goes to the first vault.
            Result<List<Vault>> vaults = VaultService.GetVaults();
            if (!vaults.IsSuccess || vaults.Value.Count == 0)
            {
                Logger.Log("ExtensionController: no vault, login not saved");
                return;
            }

            param["vaultUuid"] = vaults.Value.First().Uuid;
            if (!(VaultItemService.NewVaultItemFromBrowserJson(param) is LoginItem newItem))
            {
                Logger.Log("ExtensionController: updateVaultItem without a login");
                return;
            }

            LoginItemMetadata metadata = newItem.LoginMetadata;
            string hosts = string.Join(",", new[] { metadata.LoginUrl, metadata.Website }.Where(h => !string.IsNullOrEmpty(h)));
            Result<List<RankedVaultItem>> searchResult = SearchService.Search(hosts, VaultItemType.LoginItem);
            if (!searchResult.IsSuccess)
            {
                Logger.Log($"ExtensionController: search failed: {searchResult.Error}");
                return;
            }

            List<LoginItem> sameUsername = searchResult.Value
                .Select(r => r.Item)
                .OfType<LoginItem>()
                .Where(l => string.Equals(l.LoginMetadata.Username ?? "", metadata.Username ?? "", StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (sameUsername.Count == 0)
            {
                App.ShowNewLoginItemPopup(newItem);
                return;
            }

            string password = VaultItemService.DecryptLoginItem(newItem).Password;
            if (sameUsername.Any(l => VaultItemService.DecryptLoginItem(l).Password == password))
            {
                return;
            }

            App.ShowUpdateLoginItemPopup(sameUsername, newItem);
        }
    }
}
