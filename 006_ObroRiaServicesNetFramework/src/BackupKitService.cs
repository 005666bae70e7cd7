using System.Linq;
using ObroRia.Services.Interfaces;
using ObroRia.Services.NetFramework.Util;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace ObroRia.Services.NetFramework
{
    /// <summary>
    /// Writes the backup kit: one A4 page with the account's email, its new device key in groups
    /// of five and the QR code of both that the caller has already saved at qRCodePath. The fonts
    /// come from FontResolver's embedded files.
    /// </summary>
    public class BackupKitService : IBackupKitService
    {
        private const int KeyChunkSize = 5;
        private const double Margin = 60;
        private const double QRCodeSize = 220;

        private static readonly object FontResolverLock = new object();

        public void Generate(string email, string newDeviceKey, string pdfFilePath, string qRCodePath)
        {
            // PDFsharp takes one resolver for the whole process, set before any font is used.
            lock (FontResolverLock)
            {
                if (!(GlobalFontSettings.FontResolver is FontResolver))
                {
                    GlobalFontSettings.FontResolver = new FontResolver();
                }
            }

            var key = string.Join(" ", Enumerable.Range(0, (newDeviceKey.Length + KeyChunkSize - 1) / KeyChunkSize)
                .Select(i => newDeviceKey.Substring(i * KeyChunkSize, System.Math.Min(KeyChunkSize, newDeviceKey.Length - i * KeyChunkSize))));

            using (var document = new PdfDocument())
            {
                document.Info.Title = "ObroRia Backup Kit";
                var page = document.AddPage();
                page.Size = PdfSharp.PageSize.A4;

                using (var graphics = XGraphics.FromPdfPage(page))
                using (var qrCode = XImage.FromFile(qRCodePath))
                {
                    var title = new XFont("OpenSans-Bold", 26);
                    var label = new XFont("OpenSans-SemiBold", 12);
                    var text = new XFont("OpenSans", 11);
                    var keyFont = new XFont("Inconsolata-Bold", 18);

                    double y = Margin + 30;
                    graphics.DrawString("Your ObroRia backup kit", title, XBrushes.Black, Margin, y);
                    y += 36;
                    graphics.DrawString("Keep this page somewhere safe: you need your new device key to log in on a new device.", text, XBrushes.Black, Margin, y);

                    y += 44;
                    graphics.DrawString("Email", label, XBrushes.DimGray, Margin, y);
                    y += 20;
                    graphics.DrawString(email ?? "", text, XBrushes.Black, Margin, y);

                    y += 36;
                    graphics.DrawString("New device key", label, XBrushes.DimGray, Margin, y);
                    y += 26;
                    graphics.DrawString(key, keyFont, XBrushes.Black, Margin, y);

                    y += 40;
                    graphics.DrawString("Or scan this code with ObroRia on your new device:", text, XBrushes.Black, Margin, y);
                    graphics.DrawImage(qrCode, Margin, y + 14, QRCodeSize, QRCodeSize);
                }

                document.Save(pdfFilePath);
            }
        }
    }
}
