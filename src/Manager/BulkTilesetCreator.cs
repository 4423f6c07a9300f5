/*
 * Wraps the base layer creation with a user confirmation and, when a connected microscope manager
 * exists, creates tile layers instead of the base layers. AddLayers asks for OK or Cancel, showing
 * the number of areas, then hands off to the base AddLayers. The CreateLayerFrom override builds a
 * tile layer through the layers manager when a microscope is connected and defers to the base
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Fei.Applications.Perseus.Base.Types;
using Fei.Applications.SAL;
using Fei.Types;
using Maps.Avizo.Common;
using Maps.Avizo.Common.Types;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services;

namespace Maps.AvizoBridge.Plugin.Manager
{
    public class BulkTilesetCreator : BaseAvizoLayersCreator
    {
        private readonly IDialogService dialogService;
        private readonly IDispatcherService dispatcherService;
        private readonly IMicroscopeManager activeMicroscopeManager;

        /// <summary>
        /// False when no microscope manager was injected as well as when it is disconnected, so
        /// both cases take the plain area path.
        /// </summary>
        public bool IsMicroscopeAvailable => activeMicroscopeManager != null && activeMicroscopeManager.IsConnected; 

        public BulkTilesetCreator(ILayersManagerService layersManagerService, IDialogService dialogService, IDispatcherService dispatcherService, IMicroscopeManager activeMicroscopeManager, IAnnotationManager annotationManager) : base(layersManagerService, annotationManager, AvizoConstants.DefaultUnit)
        {
            this.dialogService = dialogService;
            this.dispatcherService = dispatcherService;
            this.activeMicroscopeManager = activeMicroscopeManager;
        }

        public override ILayer AddLayers(IVisibleLayer inputLayer, IList<AvizoAreaOfInterest> areas, ILayerGroup parentNewLayer,
            string patternLayerName)
        {
            // Queued on the dispatcher, so the main window is brought to the front without
            // blocking this call.
            dispatcherService.BeginInvoke(() =>
            {
                Application.Current.MainWindow.Activate();
            });

            // The wording uses the same test as CreateLayerFrom: tile sets with a microscope,
            // areas of interest without one.
            string layerNaming = (IsMicroscopeAvailable) ? "tile sets" : "areas of interest"; 
            

            MessageDialog.Result confirmation = dialogService.ShowMessage(
                "Creation of " + layerNaming,
                $"Do you want to create the {areas.Count} {layerNaming} found by Avizo/Amira?",
                MessageDialog.ButtonPreset.Ok_Cancel, MessageDialog.DialogIcon.Question);
            // Any result other than Ok returns null and creates no layers.
            if (confirmation != MessageDialog.Result.Ok)
            {
                return null;
            }

            return base.AddLayers(inputLayer, areas, parentNewLayer, patternLayerName);
        }

        protected override ILayer CreateLayerFrom(IVisibleLayer inputLayer, ILayerGroup parentNewLayer,
            string patternLayerName,
            PointLength transformedOriginPoint, Length transformedWidth, Length transformedHeight,
            Angle newLayerRotation,
            bool checkDisplayName = true)
        {
            if (!IsMicroscopeAvailable)
            {
                return base.CreateLayerFrom(inputLayer, parentNewLayer, patternLayerName, transformedOriginPoint, transformedWidth, transformedHeight, newLayerRotation, checkDisplayName);
            }

            // X and Y come from the transformed area origin; the rotation is the input layer's
            // stage rotation, or zero when it has none.
            Position layerPosition = new Position()
            {
                X = transformedOriginPoint.X.ToQuantity(),
                Y = transformedOriginPoint.Y.ToQuantity(),
                R = inputLayer.StagePosition.R?.ToQuantity() ?? new Fei.Common.Quantities.Angle(0)
            };

            // Rows, Columns, template and tile layer manager are left empty; width, height and
            // area rotation carry the transformed area. TargetGroup is the layers manager's own
            // instance for the parent's Guid, and the cast throws if that lookup returns a layer
            // that is not a group.
            TileLayerCreationParameters parameters = new TileLayerCreationParameters( layerPosition.ToBaseType(), false)
            {
                TileLayerManager = null,
                TargetGroup = (ILayerGroup)this.layersManagerService.FindLayer(parentNewLayer.Guid),
                TileSetTemplate = null,
                Name = patternLayerName,
                Width = transformedWidth,
                Height = transformedHeight,
                Rows = 0,
                Columns = 0,
                AreaRotation = newLayerRotation
            };
            return this.layersManagerService.CreateNewTileLayer(parameters); 
        }
    }
}
