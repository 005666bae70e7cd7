/*
 * Renders text as a QR code with ZXing at the requested pixel size and margin, and saves it as a
 * PNG file at the given path.
 */
using System.Drawing.Imaging;
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using System.Runtime.InteropServices;
using ZXing;
using Result = ObroRia.Common.Result;
using ZXing.Common;

namespace ObroRia.Services.NetFramework
{
    public class QRCodeService : IQRCodeService
    {
        /// <inheritdoc />
        public Result GenerateQRCode(string content, string outputPath, int height, int width, int margin)
        {
            var encodingOptions = new EncodingOptions()
            {
                Height = height,
                Width = width,
                Margin = margin
            };

            var writer = new BarcodeWriter()
            {
                Format = BarcodeFormat.QR_CODE,
                Options = encodingOptions
            };

            var qrBitMap = writer.Write(content);

            // Only an ExternalException from the GDI+ save becomes InternalError; other
            // exceptions, including any from encoding the content, reach the caller.
            try
            {
                qrBitMap.Save(outputPath, ImageFormat.Png);
            }
            catch (ExternalException)
            {
                return Result.Failure(ErrorType.InternalError);
            }

            return Result.Success();
        }
    }
}
