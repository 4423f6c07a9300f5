/*
 * Creates a new AvizoClient from the given settings on each call; AvizoAnalysis gets this factory
 * from the factory locator to build its own client.
 */
using Maps.AvizoBridge.Plugin.Factories.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Manager.Helpers;
using Maps.AvizoBridge.Plugin.Settings;

namespace Maps.AvizoBridge.Plugin.Factories
{
    public class AvizoClientFactory : IAvizoClientFactory
    {
        public IAvizoClient CreateAvizoClient(IAvizoBridgeSettings avizoBridgeSettings)
        {
            return new AvizoClient(avizoBridgeSettings);
        }
    }
}
