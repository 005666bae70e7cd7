using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ObroRia.Common.Extensions
{
    public static class CertificateExtensions
    {
        /// <summary>
        /// The certificate's public-key pin: base64 of the SHA-256 of its DER SubjectPublicKeyInfo.
        /// </summary>
        public static string GetPublicKeyPinningHash(this X509Certificate certificate)
        {
            var der = certificate.GetRawCertData();
            // Certificate ::= SEQUENCE { tbsCertificate SEQUENCE { [0] version OPTIONAL,
            // serialNumber, signature, issuer, validity, subject, subjectPublicKeyInfo, ... } ... }
            var position = 0;
            ReadHeader(der, ref position);
            ReadHeader(der, ref position);
            if (der[position] == 0xA0)
            {
                position = SkipElement(der, position);
            }

            for (var i = 0; i < 5; i++)
            {
                position = SkipElement(der, position);
            }

            var end = SkipElement(der, position);
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(der, position, end - position));
            }
        }

        /// <summary>Reads a DER tag and length, leaving the position at the content; returns its length.</summary>
        private static int ReadHeader(byte[] der, ref int position)
        {
            position++;
            int length = der[position++];
            if (length > 0x7F)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++)
                {
                    length = (length << 8) | der[position++];
                }
            }

            return length;
        }

        private static int SkipElement(byte[] der, int position)
        {
            var length = ReadHeader(der, ref position);
            return position + length;
        }
    }
}
