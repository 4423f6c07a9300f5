/*
 * Contract for creating an analysis of one image layer from settings, a layer creator, a parameter
 * cache and an icon provider; AvizoAnalysisFactory implements it by returning an AvizoAnalysis.
 */
using Maps.Avizo.Common.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Manager;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;

namespace Maps.AvizoBridge.Plugin.Factories.Interfaces
{
    public interface IAvizoAnalysisFactory
    {
        IAvizoAnalysis CreateAvizoAnalysis(IAvizoBridgeSettings avizoBridgeSettings, IImageLayer imageLayer, IAvizoLayersCreator tilesetCreator, ILayerDataCache<AvizoLayerParameters> dataCache, AvizoLayerIconProvider iconProvider);
    }
}
