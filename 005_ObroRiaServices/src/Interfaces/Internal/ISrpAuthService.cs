/*
 * Creates an account and returns a key ring, or logs in and returns a session; both calls take an
 * email, vault pass and new-device key.
 */
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models;

namespace ObroRia.Services.Interfaces.Internal
{
    public interface ISrpAuthService
    {
        Task<Result<KeyRing>> CreateAccountAsync(string email, DisposableString vaultPass, string newDeviceKey);

        Task<Result<Session>> LoginAsync(string email, DisposableString vaultPass, string newDeviceKey);
    }
}
