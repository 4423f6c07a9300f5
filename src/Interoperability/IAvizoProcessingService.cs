using Maps.Plugins.Interfaces;
using System.Threading.Tasks;

namespace Maps.AvizoBridge.Plugin.Interoperability
{
    /// <summary>
    /// Entry point other plugins use to ask for a layer analysis.
    /// </summary>
    public interface IAvizoProcessingService : IPluginInteroperability, IPluginDescriptor
    {
        /// <summary>
        /// Send an image to the Amira Host and play the analysis.
        /// </summary>
        /// <param name="layer">The image to treat.</param>
        Task AnalyseLayer(ILayer layer);

        /// <summary>
        /// Determines whether the service is configured by the plugin instance and is available for use.
        /// </summary>
        /// <value><c>true</c> if this instance is configured; otherwise, <c>false</c>.</value>
        bool IsConfigured { get; }
    }
}
