/*
 * Gets or regenerates the server certificate and keeps a set of validated browser certificates. It
 * also derives a verification token from a server and browser certificate pair, and a hash string
 * from a server certificate.
 */
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Encryption;

namespace ObroRia.Services.Interfaces
{
    public interface ICertificateService
    {
        ServerCertificate GetServerCertificate();

        ServerCertificate RegenerateServerCertificate();

        Result AddBrowserCertificate(BrowserCertificate certificate);

        bool HasValidatedBrowserCertificate(BrowserCertificate certificate);

        List<BrowserCertificate> GetValidatedBrowserCertificates();

        /// <summary>
        /// Needs both certificates, and the token is a single string computed from the pair.
        /// </summary>
        string CalculateVerificationToken(ServerCertificate serverCertificate, BrowserCertificate browserCertificate);

        string HashServerCertificate(ServerCertificate certificate);
    }
}
