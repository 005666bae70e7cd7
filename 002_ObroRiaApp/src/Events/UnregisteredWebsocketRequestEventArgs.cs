/*
 * Event data that carries a browser certificate, a server certificate and a verification token.
 * The constructor stores all three values as given, and each one can still be set afterwards.
 */
using System;
using ObroRia.Models.Encryption;

namespace ObroRia.App.Events
{
	public class UnregisteredWebsocketRequestEventArgs : EventArgs
	{
		public BrowserCertificate BrowserCertificate { get; set; }

		public ServerCertificate ServerCertificate { get; set; }

		public string VerificationToken { get; set; }

		public UnregisteredWebsocketRequestEventArgs(BrowserCertificate browserCertificate, ServerCertificate serverCertificate, string verificationToken)
		{
			BrowserCertificate = browserCertificate;
			ServerCertificate = serverCertificate;
			VerificationToken = verificationToken;
		}
	}
}
