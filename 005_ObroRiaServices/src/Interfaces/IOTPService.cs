/*
 * Generates a one-time password string from a value string; IEncryptionService declares the same
 * signature.
 */
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    public interface IOTPService
    {
        string GenerateOTP(string value);
    }
}
