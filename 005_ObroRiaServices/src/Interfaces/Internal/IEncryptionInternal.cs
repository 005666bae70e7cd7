/*
 * Adds two groups to IEncryptionService: the SRP login steps (verifier, A, M1 and the M2 check)
 * and transport-message encryption with nonce setup. Following the SRP standard, A is computed
 * first, then M1 from the server's login response or from its raw salts, b and cost limits, and
 * finally the server's M2 is verified.
 */
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Encryption;

namespace ObroRia.Services.Interfaces.Internal
{
    public interface IEncryptionInternal : IEncryptionService
    {
        // SRP
        Result<SrpVerifier> CalculateSrpVerifier(string username, DisposableString passphrase, string newDeviceKey, int opslimit, int memlimit);

        Result<string> CalculateSrpA();

        Result<M1Result> CalculateM1(string email, DisposableString passphrase, string newDeviceKey, LoginInitResponse initResponse);

        /// <summary>
        /// This overload takes the salts, the server value b and the cost limits directly instead
        /// of a LoginInitResponse.
        /// </summary>
        Result<M1Result> CalculateM1(string email, DisposableString passphrase, string newDeviceKey, string saltSrp, string saltSlowHash, string b, int opsLimit, int memLimit);

        Result VerifyM2(string m2);

        // Transport Cipher
        Result InitTransportNonces(TransportNonces nonces = null);

        Result<EncryptedTransportMessage> EncryptTransportMessage(string transportKey, string message, MessageType type);

        Result<DecryptedTransportMessage> DecryptTransportMessage(string transportKey, EncryptedData message, MessageType type);

        /// <summary>
        /// The decrypt overloads accept the message either as EncryptedData or as a string.
        /// </summary>
        Result<DecryptedTransportMessage> DecryptTransportMessage(string transportKey, string message, MessageType type);
    }
}
