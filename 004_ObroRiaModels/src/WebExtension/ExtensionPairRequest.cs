/*
 * Holds a pairing request from a browser extension: its token, the browser's name, and a callback
 * taking a bool for whoever handles the request to call.
 */
using System;

namespace ObroRia.Models.WebExtension
{
    public class ExtensionPairRequest
    {
        public string Token { get; }
        public string BrowserName { get; }
        public Action<bool> Callback { get; }

        public ExtensionPairRequest(string token, string browserName, Action<bool> callback)
        {
            Token = token;
            BrowserName = browserName;
            Callback = callback;
        }
    }
}
