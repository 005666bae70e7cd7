/*
 * Supplies fonts to PdfSharp from TrueType files embedded in the executing assembly.
 * ResolveTypeface maps a requested family name to a face name. GetFont then turns that face name
 * into font bytes. The face names produced by the first switch must match the cases of the second,
 * or a face silently falls back to OpenSans Regular. Bold and italic flags play no part: the
 * weight or style is chosen only by the family name the caller asks for.
 */
using System;
using System.Reflection;
using PdfSharp.Fonts;

namespace ObroRia.Services.NetFramework.Util
{
    public class FontResolver : IFontResolver
    {
        /// <summary>
        /// isBold and isItalic are never read, so asking for "OpenSans" with isBold true still
        /// gives OpenSans-Regular. A null or unknown family also reaches the default case.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            switch (familyName)
            {
                case "Rokkitt":
                    return new FontResolverInfo("Rokkitt-Regular");
                case "Inconsolata":
                    return new FontResolverInfo("Inconsolata-Regular");
                case "Inconsolata-Bold":
                    return new FontResolverInfo("Inconsolata-Bold");
                case "OpenSans-SemiBold":
                    return new FontResolverInfo("OpenSans-SemiBold");
                case "OpenSans-Bold":
                    return new FontResolverInfo("OpenSans-Bold");
                case "OpenSans-Italic":
                    return new FontResolverInfo("OpenSans-Italic");
                case "OpenSans":
                default:
                    return new FontResolverInfo("OpenSans-Regular");
            }
        }

        public byte[] GetFont(string faceName)
        {
            // Each case name must equal a face string returned above, compared case-sensitively.
            switch (faceName)
            {
                case "Rokkitt-Regular":
                    // The resource name is the assembly's default namespace plus the folder path
                    // and file name, joined with dots.
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.Rokkitt.ttf");
                case "Inconsolata-Regular":
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.Inconsolata-Regular.ttf");
                case "Inconsolata-Bold":
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.Inconsolata-Bold.ttf");
                case "OpenSans-SemiBold":
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.OpenSans-Semibold.ttf");
                case "OpenSans-Bold":
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.OpenSans-Bold.ttf");
                case "OpenSans-Italic":
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.OpenSans-Italic.ttf");
                case "OpenSans":
                default:
                    return LoadFontData("ObroRia.Services.NetFramework.Assets.Fonts.OpenSans-Regular.ttf");
            }
        }

        private static byte[] LoadFontData(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                // GetManifestResourceStream returns null for an unknown resource name; that
                // becomes an ArgumentException naming the missing resource.
                if (stream == null)
                    throw new ArgumentException("No resource with name " + name);

                // The whole font is read into a buffer sized from the stream length.
                int count = (int) stream.Length;
                byte[] data = new byte[count];
                stream.Read(data, 0, count);

                return data;
            }
        }
    }
}
