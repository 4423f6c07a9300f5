/*
 * Runs one Avizo/Amira analysis for an image layer. StartAnalysis checks the connection and the
 * shared folders, writes the layer image into the Maps-side shared folder, marks the layer as
 * processing and hands the Avizo-side path and the physical extents to the client. When the client
 * calls back, ProcessResults reads the sites CSV from the same folder and adds the areas it finds
 * as layers. Both hosts see one image name and one result name, so the Maps path is the one
 * written and the Avizo path is the one sent. StopAnalysis needs an earlier StartAnalysis, because
 * StartAnalysis creates the cancellation source that StopAnalysis cancels.
 */
using Fei.Types;
using Maps.Avizo.Common.Helpers;
using Maps.Avizo.Common.Interfaces;
using Maps.Avizo.Common.Locator;
using Maps.Avizo.Common.Types;
using Maps.AvizoBridge.Plugin.Factories.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Properties;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Common.Extensions;
using Maps.Common.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Maps.AvizoBridge.Plugin.Manager.Analysis
{
    public class AvizoAnalysis : IAvizoAnalysis, IDisposable
    {
        /// <summary>
        /// Passed as the timeout to both checks in CanCommunicateWithAvizo; its unit is whatever
        /// the client uses.
        /// </summary>
        private const int timeOut = 2;

        private readonly IAvizoBridgeSettings avizoBridgeSettings;
        private readonly IImageDataService imageDataService;
        private readonly IAvizoLayersCreator tilesetCreator;
        private readonly IDispatcherService dispatcherService;
        private readonly IAvizoClient avizoClient;
        private readonly IImageLayer layer;
        private readonly ILayerDataCache<AvizoLayerParameters> dataCache;
        private readonly AvizoLayerIconProvider iconProvider;

        /// <summary>
        /// Created anew by each StartAnalysis and cancelled either by StopAnalysis or through the
        /// progress dialog's token; it is null until StartAnalysis runs.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Reset to 1.0 before each send and passed by reference to the client, which can overwrite
        /// them; ProcessResults then reads areas using the X value.
        /// </summary>
        private double defaultVoxelSizeX;
        private double defaultVoxelSizeY;

        /// <summary>
        /// Resolved from the service locator on every access rather than stored.
        /// </summary>
        private IDialogFactoryService dialogFactoryService => MapsServices.GetService<IDialogFactoryService>();

        /// <summary>
        /// The layer display name plus the extension of the configured format, so a layer named
        /// Layer1 becomes Layer1 with that extension; both shared-folder paths use this name.
        /// </summary>
        private string inputImageName => $"{layer.DisplayName}.{avizoBridgeSettings.Format.ToFileExtension()}";
        private string exchangeMapsFolder => avizoBridgeSettings.MapsHostSharedPath;
        private string exchangeAvizoFolder => avizoBridgeSettings.AvizoHostSharedPath;

        /// <summary>
        /// The image file as seen from the Maps host, where it is written and deleted.
        /// </summary>
        public string InputImageMapsPath => Path.Combine(exchangeMapsFolder, inputImageName);
        /// <summary>
        /// The same file as seen from the Avizo host; this is the path sent in the load command.
        /// </summary>
        public string InputImageAvizoPath => Path.Combine(exchangeAvizoFolder, inputImageName);
        public string ResultPath => Path.Combine(exchangeMapsFolder, AvizoConstants.SitesFileName);

        public AvizoAnalysis(IAvizoBridgeSettings avizoBridgeSettings, IImageLayer imageLayer, IAvizoLayersCreator tilesetCreator, ILayerDataCache<AvizoLayerParameters> dataCache, AvizoLayerIconProvider iconProvider)
        {
            layer = imageLayer;
            this.avizoBridgeSettings = avizoBridgeSettings;
            this.tilesetCreator = tilesetCreator;
            this.dataCache = dataCache;
            this.iconProvider = iconProvider;

            imageDataService = MapsServices.GetService<IImageDataService>();
            dispatcherService = MapsServices.GetService<IDispatcherService>();
            // Each analysis builds its own client from the settings it was given.
            avizoClient = FactoryLocator.Current.GetService<IAvizoClientFactory>().CreateAvizoClient(avizoBridgeSettings);
        }

        public bool StartAnalysis(ILayer layerAdapter, out string errorMessage)
        {
            cancellationTokenSource = new CancellationTokenSource();

            using (var analysisWorkDialog = dialogFactoryService.CreateProgressDialog("Please wait", "Sending image to Avizo/Amira ..."))
            {
                // The dialog does not cancel itself on close. Its token is linked to this
                // analysis's source instead, so the client sees any cancellation made through the
                // dialog.
                analysisWorkDialog.CancelOnClose = false;
                analysisWorkDialog.CancellationToken.Register(cancellationTokenSource.Cancel);
                analysisWorkDialog.ShowDialog();

                if (CanCommunicateWithAvizo(out errorMessage))
                {
                    // Stale image and result files are removed first, so an old sites.csv cannot
                    // be read as this run's result.
                    try
						{ CleanSharedFolder();
							ImageLayerHelper.SettingUpFilesForAvizo(this.imageDataService, this.layer, avizoBridgeSettings.Format.GetEncoder(), InputImageMapsPath, avizoBridgeSettings.Encoding.GetPixelFormat(), null);
						}
					catch (InvalidOperationException)
                    {
                        // An InvalidOperationException during file setup is reported as an
                        // oversized image. The dialog is closed and false is returned before the
                        // layer is marked as processing.
                        errorMessage = $"{layer.DisplayName} cannot be sent to Avizo/Amira, image is too large." +
                            $"{Environment.NewLine}Image size must not exceed bitmap size : 67108863 pixels.";

                        analysisWorkDialog.Close();
                        Log.Error($"Error thrown when setting up files for Avizo analysis: {errorMessage}.");

                        MapsServices.GetService<IDialogService>().ShowMessage("Failed to send data to Avizo/Amira", errorMessage);
                        return false;
                    }

                    // Reset so a value left from an earlier run is not reused if the client does
                    // not set these sizes.
                    defaultVoxelSizeX = 1.0;
                    defaultVoxelSizeY = 1.0;

                    // Marks the layer as being processed and refreshes its status icon;
                    // ProcessResults or StopAnalysis clears the flag again.
                    UpdateLayerParameter(layer, true);

                    double dWidthValue = this.layer.Width.ToFeiType().GetValue(AvizoConstants.DefaultUnit);
                    double dHeightValue = this.layer.Height.ToFeiType().GetValue(AvizoConstants.DefaultUnit);
                    // Physical size of one pixel in the default unit; for example, 1000 nm over
                    // 500 pixels gives 2 nm.
                    double dPixelWRef = dWidthValue / this.layer.WidthInPixels;
                    double dPixelHRef = dHeightValue / this.layer.HeightInPixels;

                    // Width and height are sent minus one pixel, so the example gives 998 nm,
                    // which is (pixels - 1) times the pixel size and is the extent of the box that
                    // starts at 0 in the load command. The callback runs ProcessResults for the
                    // adapter layer.
                    avizoClient.SendImageAndWaitForResult(InputImageAvizoPath, exchangeAvizoFolder, this.layer.Width.ToFeiType().GetValue(AvizoConstants.DefaultUnit) - dPixelWRef,
                        this.layer.Height.ToFeiType().GetValue(AvizoConstants.DefaultUnit) - dPixelHRef, analysisWorkDialog, cancellationTokenSource.Token,
                        ref defaultVoxelSizeX, ref defaultVoxelSizeY, () => ProcessResults(layerAdapter));

                    Log.Info("Successfully start analysis with Avizo.");
                }
                else
                {
                    Log.Warning($"Cannot communicate with Avizo host: {errorMessage}.");
                    analysisWorkDialog.Close();
                }
            }
            // True only when no message was set; after a failed connection the message stays set
            // and the method returns false.
            return string.IsNullOrWhiteSpace(errorMessage);
        }

        public void StopAnalysis()
        {
            // Clears the processing flag, then cancels the running exchange and deletes the shared
            // files.
            UpdateLayerParameter(this.layer, false);
            cancellationTokenSource.Cancel();
            CleanSharedFolder();
            Dispose(false);
            Log.Info($"Stopped analysis with Avizo for layer {this.layer.DisplayName}.");
        }

        private void ProcessResults(ILayer layerAdapter)
        {
            // Areas are read from the sites CSV using the layer's physical size and the voxel size
            // the client reported.
            IList<AvizoAreaOfInterest> areas = MeasureFileReader.LoadAOIsFrom(ResultPath, AvizoConstants.SeparatorCsvFile,
                this.layer.Width.ToFeiType(), this.layer.Height.ToFeiType(), UnitBase<LinearUnit, Length>.Empty,
                UnitBase<LinearUnit, Length>.Empty, defaultVoxelSizeX, AvizoConstants.DefaultUnit);

			UpdateLayerParameter(layerAdapter, false);

            // Adding and selecting the layers is queued on the dispatcher; the new group goes
            // under the adapter layer's parent.
            dispatcherService.BeginInvoke(() =>
            {
                var parentGroup = MapsServices.GetService<ILayersManagerService>().FindParent(layerAdapter.Guid);
                var newGroup = tilesetCreator.AddLayers(layerAdapter as IVisibleLayer, areas, parentGroup, "AvizoArea");
                MapsServices.GetService<ISelectionService>().SelectLayer(newGroup);
            });
        }

        private void UpdateLayerParameter(ILayer layerAdapter, bool currentlyProcessed)
        {
            // The flag is set at once in the cache, while the icon refresh is queued on the
            // dispatcher.
            this.dataCache.GetOrCreateParameters(layerAdapter).HasBeenProcessed = currentlyProcessed;
            this.dispatcherService.BeginInvoke(() => iconProvider.RequestStatusIconChanged(layerAdapter));
        }

        /// <summary>
        /// If the Maps folder is missing it is created, so the image write that follows has a place
        /// to go.
        /// </summary>
        private void CleanSharedFolder()
        {
            if (Directory.Exists(exchangeMapsFolder))
            {
                if (File.Exists(InputImageMapsPath))
                {
                    File.Delete(InputImageMapsPath);
                }

                if (File.Exists(ResultPath))
                {
                    File.Delete(ResultPath);
                }
            }
            else
            {
                Directory.CreateDirectory(exchangeMapsFolder);
            }
        }

        private bool CanCommunicateWithAvizo(out string errorMessage)
        {
            errorMessage = null;
            // The shared folder check runs only after the connection check succeeds.
            if (!avizoClient.CanConnectToAvizo(CancellationToken.None, timeOut))
            {
                errorMessage = $"Connection to {avizoBridgeSettings.AvizoHost}:{avizoBridgeSettings.AvizoPort} failed." +
                    $"\n\n" +
                    $"Please check that the Avizo/Amira IP is correct (Options > Avizo/Amira Settings ...), and that Avizo/Amira is running.";
            }
            else if (!avizoClient.AreSharedFolderCompatible(timeOut))
            {
                // Appending to the null message gives just this text.
                errorMessage += "Analysis cannot be performed since shared folder from Maps and Avizo/Amira host are not identical.";
            }
            // A null message means both checks passed.
            return errorMessage == null;
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The cancellation source is the only resource owned here, and it is disposed only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                cancellationTokenSource?.Dispose();
            }
        }

        #endregion IDisposable
    }
}
