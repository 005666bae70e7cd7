/*
 * Event data that holds one browser string, fixed by the constructor.
 */
using System;

namespace ObroRia.App.Events
{
	public class WebsocketConnectedEventArgs : EventArgs
	{
		public string Browser { get; }

		public WebsocketConnectedEventArgs(string browser)
		{
			Browser = browser;
		}
	}
}
