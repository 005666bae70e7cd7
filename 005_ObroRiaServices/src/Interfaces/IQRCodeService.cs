/*
 * Writes a QR code for the given content to an output path, using the given height, width and
 * margin.
 */
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    public interface IQRCodeService
    {
        Result GenerateQRCode(string content, string outputPath, int height, int width, int margin);
    }
}
