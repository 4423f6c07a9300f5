/*
 * Supplies layer status icons from the Avizo data cache: a layer gets an AvizoIconControl as its
 * status icon only after its cached parameters mark it processed, and raising StatusIconChanged
 * through RequestStatusIconChanged lets listeners ask for the icon again.
 */
using System;
using System.Windows.Controls;
using Maps.AvizoBridge.Plugin.Views;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Services.Layers.DataCache;

namespace Maps.AvizoBridge.Plugin.Manager
{
    public class AvizoLayerIconProvider : ILayerIconProvider
    {

        private ILayerDataCache<AvizoLayerParameters> dataCache;

        public AvizoLayerIconProvider(ILayerDataCache<AvizoLayerParameters> dataCache)
        {
            this.dataCache = dataCache;
        }

        public Control GetIconControl(ILayer layer)
        {
            // No regular icon is supplied for any layer; only the status icon varies.
            return null;
        }
        public Control GetStatusIconControl(ILayer layer)
        {
            AvizoLayerParameters parameters = dataCache.GetParameters(layer);
            // A layer with no cached parameters gets no status icon, the same as one that has not
            // been processed.
            if (parameters != null && parameters.HasBeenProcessed)
            {
                return new AvizoIconControl();
            } else
            {
                return null;
            }
        }

        public event EventHandler<LayerEventArgs> StatusIconChanged;

        public void RequestStatusIconChanged(ILayer layer)
        {
            StatusIconChanged?.Invoke(this, new LayerEventArgs(layer));
        }
    }
}
