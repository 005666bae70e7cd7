/*
 * Creates accounts and performs SRP login by pairing local cryptographic steps from the encryption
 * service with calls to the API client. Account creation wipes the local key ring, generates new
 * keys and an SRP verifier, and registers them with the server. Login runs a fixed chain where
 * each step needs the previous step's output and any failure is returned at once; success yields a
 * Session from the device id, the key K and the server's login data.
 */
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using System;
using System.Threading.Tasks;

namespace ObroRia.Services.Implementations
{
    internal class SrpAuthService : ISrpAuthService
    {
        private IEncryptionInternal EncryptionService { get; set; }
        private IApiClientService ApiClientService { get; set; }

        public SrpAuthService(IEncryptionInternal encryptionService, IApiClientService apiClientService)
        {
            this.EncryptionService = encryptionService;
            this.ApiClientService = apiClientService;
        }

        public async Task<Result<KeyRing>> CreateAccountAsync(string email, DisposableString vaultPass, string newDeviceKey)
        {
            // wipe local key ring, if any exists
            EncryptionService.WipeKeyRing();

            // generate new key ring & SRP verifier
            var keyResult = EncryptionService.GenerateKeys(vaultPass, newDeviceKey);
            // Both results are computed before either is checked, so a failure in either gives the
            // same Encryption error and nothing is sent to the server.
            var srpResult = EncryptionService.CalculateSrpVerifier(email, vaultPass, newDeviceKey, ConstantDefinitions.OpsLimit, ConstantDefinitions.MemLimit);

            if (!keyResult.IsSuccess || !srpResult.IsSuccess)
            {
                return Result<KeyRing>.Failure(ErrorType.Encryption);
            }

            var createAccountResult = await ApiClientService.CreateAccountAsync(email, keyResult.Value, srpResult.Value);
            if (createAccountResult.IsSuccess)
            {
                // The key ring is returned only after the server accepts the account; the local
                // ring has been wiped and regenerated either way.
                return Result<KeyRing>.Success(keyResult.Value);
            }
            return Result<KeyRing>.Failure(createAccountResult.Error);
            
        }

        public async Task<Result<Session>> LoginAsync(string email, DisposableString vaultPass, string newDeviceKey)
        {
            // a = Client.StartAuthentication()
            var srpAResult = EncryptionService.CalculateSrpA();
            if (!srpAResult.IsSuccess)
            {
                return Result<Session>.Failure(srpAResult.Error);
            }

            // salt, serverB, deviceId = API.LoginInit(email, srpA)
            var loginInitResult = await ApiClientService.LoginInitAsync(email, srpAResult.Value);
            // This value carries the salt, server B and device id that both CalculateM1 and
            // LoginEvidence need, so it is kept through the remaining steps.
            if (!loginInitResult.IsSuccess)
            {
                return Result<Session>.Failure(loginInitResult.Error);
            }

            // m1 = client.ProcessChallenge(salt, serverB)
            var m1Result = EncryptionService.CalculateM1(email, vaultPass, newDeviceKey, loginInitResult.Value);
            if (!m1Result.IsSuccess)
            {
                return Result<Session>.Failure(m1Result.Error);
            }

            // m2, loginData, token = API.LoginEvidence(m1)
            var loginEvidenceResult = await ApiClientService.LoginEvidenceAsync(m1Result.Value.M1, loginInitResult.Value.DeviceId);
            if (!loginEvidenceResult.IsSuccess)
            {
                return Result<Session>.Failure(loginEvidenceResult.Error);
            }

            // verify server evidence and we're done
            var verifyM2Result = EncryptionService.VerifyM2(loginEvidenceResult.Value.Item1.M2);
            // The session is built only after the server's M2 proof checks out; K comes from the
            // M1 step and the device id from LoginInit.
            if (!verifyM2Result.IsSuccess)
            {
                return Result<Session>.Failure(verifyM2Result.Error);
            }

            // return Session
            return Result<Session>.Success(new Session(loginInitResult.Value.DeviceId,
                m1Result.Value.K,
                loginEvidenceResult.Value.Item2));
        }
    }
}
