/*
 * Contract for building an Avizo client from bridge settings; AvizoAnalysis gets it from the
 * factory locator.
 */
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Manager.Helpers;
using Maps.AvizoBridge.Plugin.Settings;

namespace Maps.AvizoBridge.Plugin.Factories.Interfaces
{
    public interface IAvizoClientFactory
    {
        IAvizoClient CreateAvizoClient(IAvizoBridgeSettings avizoBridgeSettings);
    }
}
