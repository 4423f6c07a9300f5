/*
 * Backs the Avizo/Amira post-processing action and the layer context menu. Its command sends the
 * currently selected layer to the processing service and reports any failure through the log and
 * an error dialog. The command is enabled, and the tooltip is null, only while the service reports
 * itself configured. Settings changes requery the command and refresh the tooltip, selection
 * changes refresh CurrentLayer, and both subscriptions are removed on dispose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Maps.AvizoBridge.Plugin.ViewModels
{
    public class AvizoLayerViewModel : ViewModelBase
    {
        private readonly IAvizoProcessingService avizoProcessingService;
        private readonly ISelectionService selectionService;
        private readonly AvizoBridgeSettings avizoBridgeSettings;

        /// <summary>
        /// True only when there is a service and a selected layer; this is separate from the
        /// command's can-execute, which checks configuration only.
        /// </summary>
        public bool AvizoAnalysisSupported => avizoProcessingService != null && CurrentLayer != null;

        public IMapsCommand AnalyzeWithAvizoCommand { get; }

        public ILayer CurrentLayer => selectionService.CurrentLayer;

        public string AnalyzeWithAvizoToolTip => GenerateAnalyzeWithAvizoToolTip();

        public AvizoLayerViewModel(IAvizoProcessingService avizoProcessingService, ISelectionService selectionService, AvizoBridgeSettings avizoBridgeSettings)
        {
            this.avizoProcessingService = avizoProcessingService;
            this.selectionService = selectionService;
            this.avizoBridgeSettings = avizoBridgeSettings;
            this.avizoBridgeSettings.PropertyChanged += AvizoBridgeSettings_PropertyChanged;
            this.selectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;

            // The command runs the async analysis and uses CanAnalyzeWithAvizo to decide whether
            // it is enabled.
            AnalyzeWithAvizoCommand = new MapsCommand(async param => await AnalyseWithAvizoAsync(),
                CanAnalyzeWithAvizo, nameof(AnalyzeWithAvizoCommand));
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                selectionService.CurrentLayerChanged -= SelectionService_CurrentLayerChanged;
                avizoBridgeSettings.PropertyChanged -= AvizoBridgeSettings_PropertyChanged;
            }

            base.OnDispose(disposing);
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CurrentLayer));
        }

        private void AvizoBridgeSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The configuration may have changed, so the command's enabled state and the tooltip
            // text are recomputed.
            AnalyzeWithAvizoCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(AnalyzeWithAvizoToolTip));
        }

        /// <summary>
        /// Public so the plugin can pass it as the action's tooltip delegate; null means no warning
        /// is shown.
        /// </summary>
        public string GenerateAnalyzeWithAvizoToolTip()
        {
            return CanAnalyzeWithAvizo() ? null : "Avizo/Amira connection is not configured.";
        }

        private async Task AnalyseWithAvizoAsync()
        {
            // Captures the layer selected when the command runs, so a later selection change does
            // not affect this run.
            Task analyseTask = avizoProcessingService.AnalyseLayer(CurrentLayer);

            try
            {
                // The exception is swallowed here and the task's Exception is checked below; a
                // cancelled task leaves it null, so nothing is reported.
                await analyseTask;
            }
            catch (Exception)
            {
                // Reported below from the task's aggregated exception
            }


            if (analyseTask.Exception != null)
            {
                // Flatten merges nested AggregateExceptions so the log and the dialog see every
                // inner error.
                Properties.Log.Error("Exception while sending layer image to Avizo/Amira", analyseTask.Exception.Flatten());
                Common.Services.MapsServices.GetService<IDialogService>().ShowUnexpectedError("Exception while sending layer image to Avizo/Amira",
                    analyseTask.Exception.Flatten(), true);
            }
        }

        private bool CanAnalyzeWithAvizo()
        {
            return avizoProcessingService != null && avizoProcessingService.IsConfigured;
        }

    }
}
