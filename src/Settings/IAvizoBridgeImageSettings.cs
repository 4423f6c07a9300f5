/*
 * Read-write encoding and file format settings for exported images.
 */
namespace Maps.AvizoBridge.Plugin.Settings
{
    public interface IAvizoBridgeImageSettings
    {
        AvizoImageEncoding Encoding { get; set; }
        AvizoImageFormat Format { get; set; }
    }
}
