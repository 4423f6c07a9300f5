/*
 * Holds the service locator and the shared settings given by the plugin, and is the data context
 * of every main-menu view the plugin creates.
 */
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;

namespace Maps.AvizoBridge.Plugin.ViewModels
{
    public class PluginMainMenuViewModel : ViewModelBase
    {
        private IServiceLocator serviceFactory;
        private IAvizoBridgeSettings avizoBridgeSettings;

        public PluginMainMenuViewModel(IServiceLocator serviceFactory, IAvizoBridgeSettings avizoBridgeSettings)
        {
            this.serviceFactory = serviceFactory;
            this.avizoBridgeSettings = avizoBridgeSettings;
        }
    }
}
