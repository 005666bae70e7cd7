/*
 * Routes each text message from a websocket client to an app action. The message is read as a JSON
 * array of strings, and the first entry that starts with the app's URI scheme (in any letter case)
 * is parsed as a URI. The URI host "sync" sends a ShowThickClientMessage with true, and
 * "achievements" opens the achievements view. Any other host, bad JSON or a malformed URI falls
 * through to a plain ShowThickClientMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace ObroRia.App.WebExtension
{
    internal class WebsocketLaunchService: WebSocketBehavior
    {
        #region Properties

        private ILoggerService Logger { get; }

        #endregion

        private const string OBRORIA_URI_SCHEME = "obroria://";

        public WebsocketLaunchService(ILoggerService logger)
        {
            Logger = logger;
        }

        #region WebSocketBehavior Implementation

        protected override void OnMessage(MessageEventArgs e)
        {
            Logger.Log($"WebsocketLaunchService message: {e.Data}");

            List<string> messageParts = null;
            try
            {
                // If the JSON is malformed, messageParts stays null, so the null-conditional below
                // yields null and only the default message is sent.
                messageParts = JsonConvert.DeserializeObject<List<string>>(e.Data);
            }
            catch (JsonException ex)
            {
                Logger.Log(ex);
            }

            var possibleUriCommand = messageParts?.FirstOrDefault(x => x.ToLower().StartsWith(OBRORIA_URI_SCHEME))
                                                 ?.ToLower();

            if (!string.IsNullOrEmpty(possibleUriCommand))
            {
                try
                {
                    var uri = new Uri(possibleUriCommand);

                    if (uri.Host.Equals("sync"))
                    {
                        Messenger.Default.Send(new ShowThickClientMessage(true));
                        // Returning here skips the fallback message at the end of the method.
                        return;
                    }
                    if (uri.Host.Equals("achievements"))
                    {
                        App.Current.ShowAchievements();
                        return;
                    }
                }
                catch (UriFormatException ex)
                {
                    Logger.Log(ex);
                }
            }

            // This fallback runs whenever no host matched, including after a logged
            // UriFormatException.
            Messenger.Default.Send(new ShowThickClientMessage());
        }

        #endregion
    }
}
