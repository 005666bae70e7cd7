using System;

namespace ObroRia.Services.Exceptions
{
    /// <summary>
    /// A request or response body could not be encrypted or decrypted with the transport key.
    /// </summary>
    public class TransportEncryptionException : Exception
    {
        public TransportEncryptionException(string message) : base(message)
        {
        }

        public TransportEncryptionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
