// Stand-in for the product's web API server, which can't be had: written from the calls that
// 005_ObroRiaServices' ApiClientService makes. This file holds the server side of SRP-6a and the
// transport-layer encryption, as the client's library does them (RFC 5054 2048-bit group with
// SHA-256; AES-256-GCM).
using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace ObroRia.Stubs.ApiServer
{
    /// <summary>SRP-6a, server side: RFC 5054 2048-bit group, g = 2, H = SHA-256.</summary>
    internal static class Srp
    {
        private const int PadLength = 256;

        private static readonly byte[] NBytes = Convert.FromHexString(
            "AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB56050" +
            "A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD50" +
            "E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93B8" +
            "55F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B14773B" +
            "CA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F87748" +
            "544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE6" +
            "AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB6" +
            "94B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73");

        internal static readonly BigInteger N = FromBytes(NBytes);
        internal static readonly BigInteger G = 2;
        private static readonly BigInteger K = FromBytes(H(NBytes, Pad(G)));

        internal static BigInteger FromBytes(byte[] bytes) => new BigInteger(bytes, isUnsigned: true, isBigEndian: true);

        internal static byte[] ToBytes(BigInteger value) => value.IsZero ? new byte[] { 0 } : value.ToByteArray(isUnsigned: true, isBigEndian: true);

        /// <summary>Lowercase hex of the big-endian bytes, without left padding.</summary>
        internal static string ToHex(BigInteger value) => Convert.ToHexStringLower(ToBytes(value));

        /// <summary>Reads a hex number; null when the text is empty or not hex.</summary>
        internal static BigInteger? ParseHex(string hex)
        {
            if (string.IsNullOrEmpty(hex) || !hex.All(Uri.IsHexDigit))
            {
                return null;
            }

            return FromBytes(Convert.FromHexString(hex.Length % 2 == 0 ? hex : "0" + hex));
        }

        internal static byte[] Pad(BigInteger value)
        {
            var bytes = ToBytes(value);
            var padded = new byte[PadLength];
            Buffer.BlockCopy(bytes, 0, padded, PadLength - bytes.Length, bytes.Length);
            return padded;
        }

        internal static byte[] H(params byte[][] parts) => SHA256.HashData(parts.SelectMany(p => p).ToArray());

        /// <summary>b random 256 bits, B = (k*v + g^b) mod N.</summary>
        internal static (BigInteger b, BigInteger B) ServerChallenge(BigInteger v)
        {
            var b = FromBytes(RandomNumberGenerator.GetBytes(32));
            var B = (K * v + BigInteger.ModPow(G, b, N)) % N;
            return (b, B);
        }

        /// <summary>
        /// Checks the client's M1. On success gives K (the session and transport key) and M2;
        /// on a wrong M1, or an A or u that SRP refuses, gives nulls.
        /// </summary>
        internal static (byte[] K, byte[] M2) VerifyClient(string identity, byte[] saltSrp, BigInteger v,
            BigInteger A, BigInteger b, BigInteger B, string m1Hex)
        {
            if (A % N == 0 || m1Hex == null || m1Hex.Length != 64 || !m1Hex.All(Uri.IsHexDigit))
            {
                return (null, null);
            }

            var u = FromBytes(H(Pad(A), Pad(B)));
            if (u.IsZero)
            {
                return (null, null);
            }

            var S = BigInteger.ModPow(A * BigInteger.ModPow(v, u, N) % N, b, N);
            var key = H(Pad(S));
            var hN = H(NBytes);
            var hG = H(Pad(G));
            var hNxorG = hN.Select((x, i) => (byte) (x ^ hG[i])).ToArray();
            var m1 = H(hNxorG, H(Encoding.UTF8.GetBytes(identity)), saltSrp, Pad(A), Pad(B), key);
            if (!CryptographicOperations.FixedTimeEquals(m1, Convert.FromHexString(m1Hex)))
            {
                return (null, null);
            }

            return (key, H(Pad(A), m1, key));
        }
    }

    /// <summary>Transport-layer encryption: AES-256-GCM, key = SHA-256(K | "body").</summary>
    internal static class Tle
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        private static byte[] BodyKey(byte[] transportKey) => SHA256.HashData(transportKey.Concat(Encoding.ASCII.GetBytes("body")).ToArray());

        /// <summary>The plaintext, or null when the tag does not verify.</summary>
        internal static byte[] Decrypt(byte[] transportKey, byte[] ciphertextAndTag, byte[] nonce)
        {
            if (nonce.Length != NonceSize || ciphertextAndTag.Length < TagSize)
            {
                return null;
            }

            var length = ciphertextAndTag.Length - TagSize;
            var plaintext = new byte[length];
            try
            {
                using (var aes = new AesGcm(BodyKey(transportKey), TagSize))
                {
                    aes.Decrypt(nonce, ciphertextAndTag.AsSpan(0, length), ciphertextAndTag.AsSpan(length), plaintext);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }

            return plaintext;
        }

        internal static (byte[] ciphertextAndTag, byte[] nonce) Encrypt(byte[] transportKey, byte[] plaintext)
        {
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var output = new byte[plaintext.Length + TagSize];
            using (var aes = new AesGcm(BodyKey(transportKey), TagSize))
            {
                aes.Encrypt(nonce, plaintext, output.AsSpan(0, plaintext.Length), output.AsSpan(plaintext.Length));
            }

            return (output, nonce);
        }
    }
}
