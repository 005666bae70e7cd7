/*
 * Builds the JSON strings sent to the web extension: fill commands for vault items and passwords,
 * and responses to requests coming from the extension. Each builder assembles an ExpandoObject.
 * Every message except the show-client command goes through SerializeMessage, which puts the
 * payload under a result key, adds requestId when one is given, and serializes the result with
 * Json.NET. Encrypted VaultItem instances are decrypted through the injected IVaultItemService
 * while their param is built. DecryptedVaultItem instances have their metadata and content placed
 * directly. Building a password fill command disposes the DisposableString it is given.
 */
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace ObroRia.App.WebExtension
{
    class ExtensionCommandBuilder
    {
        /// <summary>
        /// Used only by the login and credit card param builders, which decrypt item content
        /// through it.
        /// </summary>
        private IVaultItemService VaultItemService { get; set; }

        public ExtensionCommandBuilder(IVaultItemService vaultItemService)
        {
            VaultItemService = vaultItemService;
        }

        #region Builders

        /// <summary>
        /// Overload for encrypted items. With openAndFill set the command is OpenAndFillVaultItem,
        /// otherwise FillVaultItem. No requestId is attached.
        /// </summary>
        public string CreateFillVaultItemCommand(VaultItem item, bool openAndFill)
        {
            dynamic command = CreateVaultItemCommand(openAndFill ? ExtensionCommand.OpenAndFillVaultItem : ExtensionCommand.FillVaultItem, item);
            return SerializeMessage(command, null);
        }

        public string CreateFillVaultItemCommand(DecryptedVaultItem item, bool openAndFill)
        {
            dynamic command = CreateVaultItemCommand(openAndFill ? ExtensionCommand.OpenAndFillVaultItem : ExtensionCommand.FillVaultItem, item);
            return SerializeMessage(command, null);
        }

        /// <summary>
        /// Always uses FillVaultItem. queryMatch and whitelistMatch are added to param only when
        /// they have content, so the extension finds these keys absent rather than null or empty.
        /// For example, an empty whitelist list leaves no whitelistMatch key in the output.
        /// </summary>
        public string CreateFillLoginItemCommand(DecryptedLoginItem item, string queryMatch, IEnumerable<string> whitelistGroup)
        {
            dynamic command = CreateVaultItemCommand(ExtensionCommand.FillVaultItem, item);


            if (!String.IsNullOrEmpty(queryMatch))
            {
                command.param.queryMatch = queryMatch;
            }

            if (whitelistGroup != null && whitelistGroup.Count() > 0)
            {
                command.param.whitelistMatch = whitelistGroup;
            }

            return SerializeMessage(command, null);
        }

        /// <summary>
        /// The password is disposed inside CreatePasswordDictionary, so the caller's
        /// DisposableString cannot be used again after this call.
        /// </summary>
        public string CreateFillPasswordCommand(DisposableString password)
        {
            dynamic command = new ExpandoObject();

            // Set command
            command.command = ExtensionCommand.FillPassword;

            // Set params
            command.param = CreatePasswordDictionary(password);

            return SerializeMessage(command, null);
        }

        /// <summary>
        /// The caller's object becomes the result unchanged, paired with the given requestId; the
        /// same holds for the exceptions response below.
        /// </summary>
        public string CreateGetWeightsResponse(dynamic weights, string requestId)
        {
            return SerializeMessage(weights, requestId);
        }

        public string CreateGetExceptionsResponse(dynamic exceptions, string requestId)
        {
            return SerializeMessage(exceptions, requestId);
        }

        public string CreateGetAppStatusResponse(bool isVaultLocked, string requestId)
        {
            dynamic message = new ExpandoObject();

            // paired is always reported as true by this builder; only locked varies.
            message.paired = true;
            message.locked = isVaultLocked;

            return SerializeMessage(message, requestId);
        }

        public string CreateGetLoginTokenResponse(string token, string requestId)
        {
            dynamic message = new ExpandoObject();

            // A null or empty token produces an error key instead of a token key, so the response
            // carries exactly one of the two.
            if (String.IsNullOrEmpty(token))
                message.error = "Couldn't retrieve token";
            else
                message.token = token;

            return SerializeMessage(message, requestId);
        }

        /// <summary>
        /// Shared by the dismiss and auth-failed responses, which differ only in the error string.
        /// </summary>
        private string CreateGetLoginTokenErrorResponse(string requestId, string error)
        {
            dynamic message = new ExpandoObject();

            message.error = error;

            return SerializeMessage(message, requestId);
        }

        internal string CreateGetLoginTokenDismissResponse(string requestId)
        {
            return CreateGetLoginTokenErrorResponse(requestId, "dismissed");
        }

        internal string CreateGetLoginTokenAuthFailedResponse(string requestId)
        {
            return CreateGetLoginTokenErrorResponse(requestId, "authFailed");
        }

        /// <summary>
        /// Static and returned as a fixed literal, so it skips SerializeMessage: it has a type key
        /// and no result wrapper or requestId.
        /// </summary>
        public static string CreateShowClientCommand()
        {
            return "{\"type\":\"command\",\"command\":\"showClient\"}";
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Output shape is {"result": command, "requestId": id}. When requestId is null the key is
        /// left out entirely rather than serialized as null.
        /// </summary>
        private string SerializeMessage(dynamic command, string requestId)
        {
            dynamic message = new ExpandoObject();

            message.result = command;

            AddRequestId(message, requestId);

            return JsonConvert.SerializeObject(message);
        }

        private void AddRequestId(dynamic message, string requestId)
        {
            if (requestId != null)
                message.requestId = requestId;
        }

        /// <summary>
        /// The char buffer from GetChars is cleared once the string has been built, and the
        /// DisposableString is then disposed. The new string stays referenced by param until the
        /// message is serialized.
        /// </summary>
        private dynamic CreatePasswordDictionary(DisposableString password)
        {
            char[] passwordChars = password.GetChars();

            dynamic param = new ExpandoObject();
            param.password = new string(passwordChars);

            // clear the password from interim variables
            Array.Clear(passwordChars, 0, passwordChars.Length);
            password.Dispose();

            return param;
        }

        /// <summary>
        /// Holds the identity fields common to login and credit card items; the type-specific
        /// builders then add metadata and decrypted content on top of it.
        /// </summary>
        private dynamic CreateVaultItemParam(VaultItem item)
        {
            dynamic param = new ExpandoObject();

            param.uuid = item.Uuid;
            param.vaultUuid = item.VaultUuid;
            param.keyGenerator = item.KeyGenerator;
            param.previousUuid = item.PreviousUuid;
            param.itemUuid = item.ItemUuid;

            return param;
        }

        private dynamic CreateLoginItemParam(LoginItem item)
        {
            dynamic param = CreateVaultItemParam(item);

            param.metadata = item.LoginMetadata;
            param.content = VaultItemService.DecryptLoginItem(item);

            return param;
        }

        private dynamic CreateCreditCardItemParam(CreditCardItem item)
        {
            dynamic param = CreateVaultItemParam(item);

            param.metadata = item.CreditCardMetadata;
            param.content = VaultItemService.DecryptCreditCard(item);

            return param;
        }

        /// <summary>
        /// An item that is neither a login nor a credit card still gets a param key, set to an
        /// empty object.
        /// </summary>
        private dynamic CreateVaultItemCommand(string command, DecryptedVaultItem item)
        {
            dynamic completeCommand = new ExpandoObject();
            dynamic decryptedItem = new ExpandoObject();
            completeCommand.command = command;

            if (item is DecryptedLoginItem)
            {
                DecryptedLoginItem typedItem = (DecryptedLoginItem)item as DecryptedLoginItem;

                decryptedItem.metadata = typedItem.LoginMetadata;
                decryptedItem.content = typedItem.LoginContent;
            }
            else if (item is DecryptedCreditCardItem)
            {
                DecryptedCreditCardItem typedItem = (DecryptedCreditCardItem)item as DecryptedCreditCardItem;

                decryptedItem.metadata = typedItem.CreditCardMetadata;
                decryptedItem.content = typedItem.CreditCardContent;
            }

            completeCommand.param = decryptedItem;

            return completeCommand;
        }

        /// <summary>
        /// Unlike the decrypted overload, an item that is neither LoginItem nor CreditCardItem gets
        /// no param key at all, only command.
        /// </summary>
        private dynamic CreateVaultItemCommand(string command, VaultItem item)
        {
            dynamic completeCommand = new ExpandoObject();
            completeCommand.command = command;

            if (item is LoginItem)
            {
                completeCommand.param = CreateLoginItemParam((LoginItem)item);
            }
            else if (item is CreditCardItem)
            {
                completeCommand.param = CreateCreditCardItemParam((CreditCardItem)item);
            }

            return completeCommand;
        }
        #endregion
    }
}
