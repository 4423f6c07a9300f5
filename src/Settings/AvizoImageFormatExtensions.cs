/*
 * Translates an AvizoImageFormat into the TCL flag for the image command, the file extension
 * without a dot, and a matching WPF bitmap encoder.
 */
using System;
using System.Windows.Media.Imaging;

namespace Maps.AvizoBridge.Plugin.Settings
{
    public static class AvizoImageFormatExtensions
    {
        public static string ToTclParameter(this AvizoImageFormat format)
        {
            switch (format)
            {
                case AvizoImageFormat.Bmp:
                    return "-bmp";
                case AvizoImageFormat.Tiff:
                    return "-tif";
                default:
                    // Unknown formats return null here and in ToFileExtension, whereas GetEncoder
                    // throws, so callers of these two get null rather than an exception.
                    return null;
            }
        }

        public static string ToFileExtension(this AvizoImageFormat format)
        {
            switch (format)
            {
                case AvizoImageFormat.Bmp:
                    return "bmp";
                case AvizoImageFormat.Tiff:
                    return "tif";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A new encoder is created on every call, so no frames carry over from one caller to the
        /// next.
        /// </summary>
        public static BitmapEncoder GetEncoder(this AvizoImageFormat format)
        {
            switch (format)
            {
                case AvizoImageFormat.Bmp:
                    return new BmpBitmapEncoder();
                case AvizoImageFormat.Tiff:
                    return new TiffBitmapEncoder();
                default:
                    throw new InvalidOperationException("Conversion to ImageFormat cannot be processed with an unknown " + nameof(AvizoImageFormat) + " value.");
            }
        }
    }
}
