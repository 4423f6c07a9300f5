using System;
using System.Threading.Tasks;
using Maps.Avizo.Common.Interfaces;
using Maps.AvizoBridge.Plugin.Factories.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Properties;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Common.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;

namespace Maps.AvizoBridge.Plugin.Manager.Services
{
    /// <summary>
    /// A class for Avizo/Amira processing/analysis
    /// </summary>
    public class AvizoProcessingService : IAvizoProcessingService
    {
        #region IPluginDescriptor

        /// <summary>
        /// Provides a unique Guid for this module.
        /// </summary>
        public Guid PluginGuid => PluginGuidHolder.Guid;

        #endregion

        #region IPluginInteroperability

        /// <summary>
        /// All four host and path settings must be non-empty before the bridge counts as
        /// configured.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrEmpty(this.avizoBridgeSettings.AvizoHost) &&
                                    !string.IsNullOrEmpty(this.avizoBridgeSettings.AvizoHostSharedPath) &&
                                    !string.IsNullOrEmpty(this.avizoBridgeSettings.MapsHost) && 
                                    !string.IsNullOrEmpty(this.avizoBridgeSettings.MapsHostSharedPath);

        #endregion

        private readonly IAvizoBridgeSettings avizoBridgeSettings;
        private readonly IAvizoLayersCreator layersCreator;
        private readonly ILayerDataCache<AvizoLayerParameters> dataCache;
        private readonly AvizoLayerIconProvider iconProvider;
        private IAvizoAnalysis currentAnalysis;
        private readonly object currentAnalysisLock = new object();

        public AvizoProcessingService(IAvizoBridgeSettings avizoBridgeSettings, IAvizoLayersCreator avizoLayersCreator,
            ILayerDataCache<AvizoLayerParameters> dataCache, AvizoLayerIconProvider iconProvider)
        {
            this.avizoBridgeSettings = avizoBridgeSettings;
            this.layersCreator = avizoLayersCreator;
            this.dataCache = dataCache;
            this.iconProvider = iconProvider;
        }

        /// <summary>
        /// Sends the image obtained from the selected input layer to Avizo/Amira for analysis
        /// </summary>
        /// <param name="layer"> The selected input layer. </param>
        /// <returns> The task that completes once the analysis result has been reported. </returns>
        public Task AnalyseLayer(ILayer layer)
        {
            // Only image pyramid layers can be exported to Avizo/Amira.
            if (!(layer is IImageLayer layerPyramid))
            {
                return Task.FromException(new Exception("Could not send image to Avizo/Amira: layer " + layer.DisplayName + " is not a pyramid layer."));
            }
            Log.Info("Image layer " + layerPyramid.DisplayName + " selected to be sent to Avizo/Amira.");
            // The analysis runs off the calling thread; it returns a non-empty message when it
            // must warn the user.
            Task<string> analyseCore = Task.Run(() => this.StartAvizoAnalysis(layer, layerPyramid));
            
            // when task is finished, log result and show result in UI too!
            return analyseCore.ContinueWith(x =>
            {
                string serviceDisplayName = "Could not send image to Avizo/Amira";
            
                // A faulted task is both logged and shown with its flattened exception.
                if (x.IsFaulted)
                {
                    // show popup message to user if possible but log anyway
                    Log.Error(serviceDisplayName, x.Exception.Flatten());
                    // The fault is logged before the dialog is shown, so the log entry exists even
                    // if showing the dialog fails.
                    MapsServices.GetService<IDialogService>().ShowUnexpectedError(serviceDisplayName, x.Exception.Flatten(), true);
                } else if (! string.IsNullOrWhiteSpace(x.Result))
                {
                    // use warning instead because error does not work as expected (does not show stack trace in popup message)
                    serviceDisplayName = serviceDisplayName + ": " + x.Result; 
                    // A non-empty result is reported as a warning with its text added to the
                    // prefix.
                    Log.Warning(serviceDisplayName); 
                    MapsServices.GetService<IDialogService>().ShowMessage("Warning", x.Result);

               } 
            });
        }

        /// <summary>
        /// Only one analysis is active at a time; starting a new one stops the previous one.
        /// </summary>
        private string StartAvizoAnalysis(ILayer layerAdapter, IImageLayer imageLayer)
        {
            IAvizoAnalysis analysis;
            // Calls run on pool threads, so the previous analysis is stopped and replaced as one step.
            lock (currentAnalysisLock)
            {
                // Stop currentanalysis
                if (currentAnalysis != null)
                {
                    currentAnalysis.StopAnalysis();
                    currentAnalysis = null;
                }

                // create new analysis
                var factory = Avizo.Common.Locator.FactoryLocator.Current.GetService<IAvizoAnalysisFactory>();

                // The factory is resolved on every call, so each analysis is created fresh.
                currentAnalysis = factory.CreateAvizoAnalysis(avizoBridgeSettings, imageLayer, layersCreator, dataCache, iconProvider);
                analysis = currentAnalysis;
            }

            string message;
            analysis.StartAnalysis(layerAdapter, out message);
            return message;
        }
    }
}
