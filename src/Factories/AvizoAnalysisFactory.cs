/*
 * Builds an AvizoAnalysis from the settings, image layer, layer creator, parameter cache and icon
 * provider it is given, passing them through unchanged. It keeps no state, so each call returns a
 * separate analysis. Callers reach it through IAvizoAnalysisFactory.
 */
using Maps.Avizo.Common.Interfaces;
using Maps.AvizoBridge.Plugin.Factories.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Manager;
using Maps.AvizoBridge.Plugin.Manager.Analysis;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;

namespace Maps.AvizoBridge.Plugin.Factories
{
    public class AvizoAnalysisFactory : IAvizoAnalysisFactory
    {
        public IAvizoAnalysis CreateAvizoAnalysis(IAvizoBridgeSettings avizoBridgeSettings, IImageLayer imageLayer, IAvizoLayersCreator tilesetCreator, ILayerDataCache<AvizoLayerParameters> dataCache, AvizoLayerIconProvider iconProvider)
        {
            return new AvizoAnalysis(avizoBridgeSettings, imageLayer, tilesetCreator, dataCache, iconProvider);
        }
    }
}
