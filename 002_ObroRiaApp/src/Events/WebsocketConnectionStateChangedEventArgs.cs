/*
 * Event data that carries one SslServerState value, set once in the constructor and exposed
 * read-only to handlers.
 */
using System;
using ObroRia.App.WebExtension;

namespace ObroRia.App.Events
{
    public class WebsocketConnectionStateChangedEventArgs : EventArgs
    {
        public SslServerState State { get; }

        public WebsocketConnectionStateChangedEventArgs(SslServerState state)
        {
            State = state;
        }
    }
}
