/*
 * Maps an AvizoImageEncoding to the mode argument of the TCL image command and to a WPF pixel
 * format; both methods throw InvalidOperationException for any value outside the three known
 * cases.
 */
using System;
using System.Windows.Media;

namespace Maps.AvizoBridge.Plugin.Settings
{
    public static class AvizoImageEncodingExtensions
    {
        public static string GetTclModeValue(this AvizoImageEncoding encoding)
        {
            switch (encoding)
            {
                case AvizoImageEncoding.RGBA8:
                    return "10";
                case AvizoImageEncoding.Gray8:
                // The two gray encodings share one mode value, so the mode alone does not
                // distinguish 8-bit from 16-bit data.
                case AvizoImageEncoding.Gray16:
                    return "100";
                default:
                    throw new InvalidOperationException("TCL argument 'mode' cannot be retrieved for unknown " + nameof(AvizoImageEncoding) + " value.");
            }
        }

        public static PixelFormat GetPixelFormat(this AvizoImageEncoding encoding)
        {
            switch (encoding)
            {
                case AvizoImageEncoding.RGBA8:
                    // RGBA8 maps to WPF's Bgra32, a 32-bit format with an alpha channel.
                    return PixelFormats.Bgra32;

                case AvizoImageEncoding.Gray8:
                    return PixelFormats.Gray8;

                case AvizoImageEncoding.Gray16:
                    return PixelFormats.Gray16;
                default:
                    throw new InvalidOperationException("Pixel format cannot be retrieved for an unknown " + nameof(AvizoImageEncoding) + " value.");
            }
        }
    }
}
