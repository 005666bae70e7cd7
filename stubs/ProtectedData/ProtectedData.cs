// Stand-in for Windows DPAPI (ProtectedData), which has no Linux implementation. Only the tests
// load it, in place of the package's assembly. It seals the data with AES under a key kept in a
// file of the current user (or of the machine), as DPAPI seals it under the user's or machine's key.
using System.IO;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine
    }

    public static class ProtectedData
    {
        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            using (var aes = CreateAes(optionalEntropy, scope))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var cipher = encryptor.TransformFinalBlock(userData, 0, userData.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return result;
                }
            }
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            using (var aes = CreateAes(optionalEntropy, scope))
            {
                var iv = new byte[16];
                Buffer.BlockCopy(encryptedData, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(encryptedData, iv.Length, encryptedData.Length - iv.Length);
                }
            }
        }

        private static Aes CreateAes(byte[] entropy, DataProtectionScope scope)
        {
            var folder = Environment.GetFolderPath(scope == DataProtectionScope.CurrentUser
                ? Environment.SpecialFolder.ApplicationData
                : Environment.SpecialFolder.CommonApplicationData);
            var path = Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, "dpapi-stand-in.key");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var fresh = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(fresh);
                }
                File.WriteAllBytes(path, fresh);
            }

            var key = File.ReadAllBytes(path);
            if (entropy != null)
            {
                using (var sha = SHA256.Create())
                {
                    var mixed = new byte[key.Length + entropy.Length];
                    Buffer.BlockCopy(key, 0, mixed, 0, key.Length);
                    Buffer.BlockCopy(entropy, 0, mixed, key.Length, entropy.Length);
                    key = sha.ComputeHash(mixed);
                }
            }

            var aes = Aes.Create();
            aes.Key = key;
            return aes;
        }
    }
}
