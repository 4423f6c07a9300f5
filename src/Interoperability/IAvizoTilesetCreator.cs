/*
 * Declares a single operation that adds a layer to a tileset along with a list of areas of
 * interest.
 */
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.AvizoBridge.Plugin.Types;

namespace Maps.AvizoBridge.Plugin.Interoperability
{
    public interface IAvizoTilesetCreator
    {
        void AddTileLayer(ILayer layer, List<AvizoAreaOfInterest> areas);
    }
}
