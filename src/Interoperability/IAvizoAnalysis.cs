/*
 * Starts a layer analysis, which returns false with an error message on failure, or stops it.
 */
using Maps.Plugins.Interfaces;

namespace Maps.AvizoBridge.Plugin.Interoperability
{
	public interface IAvizoAnalysis
	{
		bool StartAnalysis(ILayer layerAdapter, out string errorMessage);

		void StopAnalysis();
	}
}
