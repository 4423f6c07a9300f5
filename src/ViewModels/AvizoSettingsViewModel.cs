/*
 * Edits the Avizo/Amira bridge settings in the settings tab. Connection hosts and shared folders
 * are inherited members, while image encoding and format are kept in local fields and copied to
 * the shared settings only on Apply. The setters reject the pair of 16-bit grayscale and Bmp by
 * throwing after storing the value. IsValid accepts either a fully blank connection or one with
 * both shared folders set that CanVerifyConnection allows. VerifyConnection tests the unsaved
 * field values on a separate task and reports the result in a dialog.
 */
using Maps.Avizo.Common.Locator;
using Maps.Avizo.Common.ViewModels;
using Maps.AvizoBridge.Plugin.Properties;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Maps.AvizoBridge.Plugin.ViewModels
{
    public class AvizoSettingsViewModel : SettingsViewModel, ISettings
    {
        private readonly IAvizoBridgeSettings avizoBridgeSettings;
        private IDialogService dialogService;
        /// <summary>
        /// Unsaved encoding and format; ImportSettings loads them and Apply pushes them to the
        /// settings object.
        /// </summary>
        private AvizoImageEncoding encoding;
        private AvizoImageFormat format;

        public AvizoImageEncoding AvizoEncoding
        {
            get
            {
                return encoding;
            }
            set
            {
                // Choosing Gray16 while Bmp is selected still stores the value, clears IsDirty and
                // raises the IsValid and settings-changed notifications, then throws so the caller
                // sees the rejection; IsValid is false for that pair.
                if (encoding != value && value == AvizoImageEncoding.Gray16 && format == AvizoImageFormat.Bmp)
                {
                    encoding = value;
                    IsDirty = false;
                    OnPropertyChanged(nameof(IsValid));
                    OnAreSettingsChanged();
                    throw new ValidationException("Cannot define 16-Bit Grayscale encoding for Bmp format.");
                }

                encoding = value;
                // Any other assignment marks the tab dirty, even one that sets the same value
                // again.
                IsDirty = true;
                OnPropertyChanged(nameof(AvizoEncoding));
                OnPropertyChanged(nameof(IsValid));
                OnAreSettingsChanged();
            }
        }

        public AvizoImageFormat AvizoFormat
        {
            get
            {
                return format;
            }
            set
            {
                // The same check as in AvizoEncoding, from the format side.
                if (format != value && value == AvizoImageFormat.Bmp && encoding == AvizoImageEncoding.Gray16)
                {
                    format = value;
                    IsDirty = false;
                    OnPropertyChanged(nameof(IsValid));
                    OnAreSettingsChanged();
                    throw new ValidationException("Cannot define Bmp format for 16-Bits Grayscale encoding.");
                }

                format = value;
                IsDirty = true;
                OnPropertyChanged(nameof(AvizoFormat));
                OnPropertyChanged(nameof(IsValid));
                OnAreSettingsChanged();
            }
        }


        public IMapsCommand BrowseSharedFolderCommand { get; }

        public override bool IsValid
        {
            get
            {
                // An all-blank connection is accepted so the bridge can be left unconfigured, as
                // long as the Gray16 and Bmp pair is not chosen.
                if (string.IsNullOrWhiteSpace(MapsSharedFolder) && string.IsNullOrWhiteSpace(AvizoSharedFolder) && string.IsNullOrWhiteSpace(AvizoIpAddress) && string.IsNullOrWhiteSpace(MapsIpAddress))
                {
                    if (encoding != AvizoImageEncoding.Gray16 || format != AvizoImageFormat.Bmp)
                    {
                        return true;
                    }
                }

                // Otherwise CanVerifyConnection must hold and both shared folders must be filled.
                // Example: IP addresses set but AvizoSharedFolder blank gives false; all four
                // fields blank with Gray16 and Bmp also gives false, because MapsSharedFolder is
                // blank.
                return CanVerifyConnection && !string.IsNullOrWhiteSpace(MapsSharedFolder)
                                           && !string.IsNullOrWhiteSpace(AvizoSharedFolder)
                                           && (encoding != AvizoImageEncoding.Gray16 || format != AvizoImageFormat.Bmp);
            }
        }

        public IMapsCommand VerifyConnectionCommand { get; }
        public List<AvizoImageEncoding> EncodingList
        {
            get
            {
                // Convert enum output to Array and convert it to list to bind with view
                return Enum.GetValues(typeof(AvizoImageEncoding)).Cast<AvizoImageEncoding>().ToList();
            }
        }

        public List<AvizoImageFormat> FormatList
        {
            get
            {
                // Convert enum output to Array and convert it to list to bind with view
                return Enum.GetValues(typeof(AvizoImageFormat)).Cast<AvizoImageFormat>().ToList();
            }
        }
        public AvizoSettingsViewModel(IDialogService dialogService, IAvizoBridgeSettings settings) :
            base(settings)
        {
            avizoBridgeSettings = settings;
            this.dialogService = dialogService;
            BrowseSharedFolderCommand = new MapsCommand((_) => BrowseSharedFolder(), () => true, nameof(BrowseSharedFolderCommand)); //ALways enabled
            // The command returns at once; VerifyConnection runs on a task started by the task
            // factory, and its dialog is shown from that task.
            VerifyConnectionCommand = new MapsCommand((_) => Task.Factory.StartNew(VerifyConnection), nameof(VerifyConnectionCommand));
            //initialize list for enums
            OnPropertyChanged("EncodingList");
            OnPropertyChanged("FormatList");
        }

        public void BrowseSharedFolder()
        {
            // The dialog opens at the current Maps shared folder; any result other than OK leaves
            // the folder unchanged.
            var result = this.dialogService.PromptForDirectory(MapsSharedFolder, "Select default folder", true, Environment.SpecialFolder.MyComputer);
            if (result.Result == Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Result.OK)
            {
                MapsSharedFolder = result.SelectedPath;
            }
        }

        public override ApplySettingsResult Apply()
        {
            // Store values in settings
            base.Apply();
            // Encoding and format are copied after base.Apply has run, and the method always
            // reports Success.
            avizoBridgeSettings.Encoding = AvizoEncoding;
            avizoBridgeSettings.Format = AvizoFormat;
            
            IsDirty = false;
            return ApplySettingsResult.Success;
        }

        /// <summary>
        /// Check if endpoint configuration to Amira is correct.
        /// Must be tested asynchronously as blocking requests might occur.
        /// </summary>
        public void VerifyConnection()
        {
            // Starts empty, so a failure before IsConnectionReady leaves only the exception
            // message.
            string message = string.Empty;
            bool isError;
            try
            {
                // Built from the tab's current, unapplied values, so the test checks what the user
                // entered rather than the stored settings.
                IAvizoBridgeSettings tempSettings = new AvizoBridgeSettings
                {
                    AvizoHost = AvizoIpAddress,
                    MapsHost = MapsIpAddress,
                    AvizoHostSharedPath = AvizoSharedFolder,
                    MapsHostSharedPath = MapsSharedFolder
                };
                // Resolves the client factory registered by the plugin's RegisterFactories.
                var client = FactoryLocator.Current.GetService<Factories.Interfaces.IAvizoClientFactory>().CreateAvizoClient(tempSettings);
                isError = !client.IsConnectionReady(out message, false); // Don't throw exceptions, neither do action, just return status bool
            }
            catch (Exception e)
            {
                isError = true;
                // Added to whatever status text was already produced.
                message += e.Message;
            }
            
            Log.Info(message);
            // The message is logged at info level either way, and the dialog icon shows error or
            // success according to isError.
            dialogService.ShowMessage("Connection to Avizo/Amira", message,
                Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.ButtonPreset.OK,
                isError ? Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.DialogIcon.Error : Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.DialogIcon.Success);
        }

        //Load values from setting file
        public override void ImportSettings()
        {
            // Assigns the fields directly, bypassing the setters, so a stored Gray16 and Bmp pair
            // loads without throwing and without marking the tab dirty.
            base.ImportSettings();
            format = avizoBridgeSettings.Format;
            encoding = avizoBridgeSettings.Encoding;
            // These notifications refresh the bound controls, because the direct field writes
            // raise none.
            OnPropertyChanged(nameof(AvizoFormat));
            OnPropertyChanged(nameof(AvizoEncoding));
            IsDirty = false;
        }
    }
}
