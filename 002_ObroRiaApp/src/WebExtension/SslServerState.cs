/*
 * Declares the four SslServerState values, Stopped through Connected, which the state-changed
 * event arguments carry to handlers.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;

using WebSocketSharp;
using WebSocketSharp.Net;
using WebSocketSharp.Server;

namespace ObroRia.App.WebExtension
{
    public enum SslServerState
    {
        Stopped,
        ConnectionWait,
        VerifyWait,
        Connected
    }
}
