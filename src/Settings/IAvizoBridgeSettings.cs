using Maps.Avizo.Common.Interfaces;

namespace Maps.AvizoBridge.Plugin.Settings
{
    /// <summary>
    /// Bridge settings: the hosts, shared folders and port common to every Avizo/Amira bridge,
    /// together with the image format and encoding of this plug-in.
    /// </summary>
    public interface IAvizoBridgeSettings : IAvizoSettings, IAvizoBridgeImageSettings
    {
    }
}
