/*
 * Produces a backup kit from an account email and new-device key, given output paths for the PDF
 * and the QR code.
 */
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Interfaces
{
    public interface IBackupKitService
    {
        void Generate(string email, string newDeviceKey, string pdfFilePath, string qRCodePath);
    }
}
