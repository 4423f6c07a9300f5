// Stand-in for the imaging host application's plug-in interfaces and small types: only the members
// that the plug-in, or the host in its place, calls. Their plain implementations are in StandIns.cs.
using Fei.Applications.SAL;
using Fei.Types;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Controls;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Maps.Plugins.Interfaces
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : class;

        IEnumerable<T> GetServices<T>() where T : class;
    }

    public interface IPluginDescriptor
    {
        Guid PluginGuid { get; }
    }

    /// <summary>
    /// What the host finds through MEF and starts with its service locator.
    /// </summary>
    public interface IPluginFactory
    {
        string DisplayName { get; }

        void Initialize(IServiceLocator serviceFactory);
    }

    public interface IApplicationState
    {
    }

    public interface IPluginInteroperability
    {
    }

    public interface ILayer
    {
        Guid Guid { get; }

        string DisplayName { get; }
    }

    public interface IVisibleLayer : ILayer
    {
        StagePosition StagePosition { get; }
    }

    public interface IImageLayer : IVisibleLayer
    {
        Fei.Common.Quantities.Length Width { get; }

        Fei.Common.Quantities.Length Height { get; }

        int WidthInPixels { get; }

        int HeightInPixels { get; }
    }

    public interface ILayerGroup : ILayer
    {
    }

    public interface IAnnotationLayer : IVisibleLayer
    {
        Guid PluginGuid { get; }
    }

    public interface IAnnotationManager : IPluginDescriptor
    {
        /// <summary>
        /// Returns true when the new layer is to be the visible annotation.
        /// </summary>
        bool OnCreateNewAnnotationLayer(IAnnotationLayer layer);
    }

    public interface IAcquisitionParameters : INotifyPropertyChanged
    {
    }

    public enum AcquisitionParameterCopyOptions
    {
        All
    }

    public class LayerEventArgs : EventArgs
    {
        public LayerEventArgs(ILayer layer)
        {
            Layer = layer;
        }

        public ILayer Layer { get; }
    }
}

namespace Maps.Plugins.Interfaces.Workflow
{
    public interface IWorkflowFactory
    {
    }

    public interface IWorkflow
    {
    }

    public interface IWorkflowCreator
    {
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface IApplicationService
    {
        bool IsOfflineViewer { get; }
    }

    /// <summary>
    /// Stores each plug-in's settings under its guid.
    /// </summary>
    public interface IConfigurationProvider
    {
        void Register(Guid pluginGuid, string name);

        /// <summary>
        /// Returns null when nothing is stored yet.
        /// </summary>
        T GetSettings<T>(Guid pluginGuid) where T : class;

        void StoreSettings<T>(Guid pluginGuid, T settings) where T : class;
    }

    public interface IMenuPopulationService
    {
        /// <summary>
        /// The factory makes the addon each time the named menu opens.
        /// </summary>
        void RegisterMenuAddon(string menuName, Guid pluginGuid, Func<object, FrameworkElement> factory);
    }

    public interface IUIPopulationService
    {
        void AddAction(PostProcessingAction action);

        void AddControl(SettingsTabControlPlugin control);
    }

    public interface ISelectionService
    {
        ILayer CurrentLayer { get; }

        event EventHandler CurrentLayerChanged;

        void SelectLayer(ILayer layer);
    }

    /// <summary>
    /// The layer tree.
    /// </summary>
    public interface ILayersManagerService
    {
        ILayer FindLayer(Guid guid);

        /// <summary>
        /// The group holding the layer, or null for a top-level layer.
        /// </summary>
        ILayerGroup FindParent(Guid guid);

        /// <summary>
        /// A new group in the parent, or at the top level when the parent is null.
        /// </summary>
        ILayerGroup CreateGroup(string name, ILayerGroup parent);

        /// <summary>
        /// A new area layer owned by the annotation manager, centred on the stage position.
        /// </summary>
        IAnnotationLayer CreateAreaLayer(IAnnotationManager annotationManager, ILayerGroup parent, string name,
            PointLength center, Length width, Length height, Angle rotation);

        ILayer CreateNewTileLayer(TileLayerCreationParameters parameters);
    }

    public interface IDispatcherService
    {
        void BeginInvoke(Action action);
    }

    public interface IMicroscopeManager
    {
        bool IsConnected { get; }
    }

    public interface IImageDataService
    {
        /// <summary>
        /// The whole image of the layer, frozen so that any thread can read it.
        /// </summary>
        BitmapSource GetImage(IImageLayer layer);
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogService
{
    public interface IDialogService
    {
        MessageDialog.Result ShowMessage(string title, string message, MessageDialog.ButtonPreset buttons = MessageDialog.ButtonPreset.OK,
            MessageDialog.DialogIcon icon = MessageDialog.DialogIcon.Information);

        void ShowUnexpectedError(string title, Exception exception, bool showDetails);

        FolderPromptResult PromptForDirectory(string selectedPath, string description, bool showNewFolderButton, Environment.SpecialFolder rootFolder);
    }

    public class FolderPromptResult
    {
        public MessageDialog.Result Result { get; set; }

        public string SelectedPath { get; set; }
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService
{
    public interface IDialogFactoryService
    {
        IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message);
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs
{
    public static class MessageDialog
    {
        /// <summary>
        /// Both spellings of OK are the same answer.
        /// </summary>
        public enum Result
        {
            None,
            Ok,
            OK = Ok,
            Cancel
        }

        public enum ButtonPreset
        {
            OK,
            Ok_Cancel
        }

        public enum DialogIcon
        {
            Information,
            Question,
            Success,
            Error
        }
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog
{
    public interface IProgressDialogViewModel<out T> : IDisposable where T : IProgressContentViewModel
    {
        /// <summary>
        /// Whether closing the dialog cancels its token.
        /// </summary>
        bool CancelOnClose { get; set; }

        /// <summary>
        /// Cancelled when the user cancels the dialog.
        /// </summary>
        CancellationToken CancellationToken { get; }

        void ShowDialog();

        void Close();
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents
{
    public interface IProgressContentViewModel
    {
    }
}

namespace Maps.Plugins.Interfaces.Controls
{
    /// <summary>
    /// Raises StatusIconChanged when the host is to ask for a layer's status icon again.
    /// </summary>
    public interface ILayerIconProvider
    {
        event EventHandler<LayerEventArgs> StatusIconChanged;
    }

    /// <summary>
    /// An action offered for layers of one type; its tooltip says why the command is disabled.
    /// </summary>
    public class PostProcessingAction : ViewModelBase
    {
        private readonly Func<string> toolTipProvider;

        public PostProcessingAction(string name, ICommand command, SolidColorBrush color, Type layerType, Func<string> toolTipProvider)
        {
            Name = name;
            Command = command;
            Color = color;
            LayerType = layerType;
            this.toolTipProvider = toolTipProvider;
        }

        public string Name { get; }

        public ICommand Command { get; }

        public SolidColorBrush Color { get; }

        public Type LayerType { get; }

        public string ToolTip { get; private set; }

        /// <summary>
        /// Reads the tooltip now and again whenever the command's state changes.
        /// </summary>
        public void Initialize()
        {
            Command.CanExecuteChanged += (sender, e) => UpdateToolTip();
            UpdateToolTip();
        }

        private void UpdateToolTip()
        {
            ToolTip = toolTipProvider();
            OnPropertyChanged(nameof(ToolTip));
        }
    }

    /// <summary>
    /// A tab of the host's settings window.
    /// </summary>
    public class SettingsTabControlPlugin
    {
        public SettingsTabControlPlugin(UserControl view, Guid pluginGuid, string header, ISettings settings)
        {
            View = view;
            PluginGuid = pluginGuid;
            Header = header;
            Settings = settings;
        }

        public UserControl View { get; }

        public Guid PluginGuid { get; }

        public string Header { get; }

        public ISettings Settings { get; }
    }
}

namespace Maps.Plugins.DataTypes
{
    /// <summary>
    /// Where a layer stands on the stage: its centre and rotation.
    /// </summary>
    public class StagePosition
    {
        public Length X { get; set; }

        public Length Y { get; set; }

        public Angle R { get; set; }
    }

    public class TileLayerCreationParameters
    {
        public TileLayerCreationParameters(PositionBase position, bool acquireNow)
        {
            Position = position;
            AcquireNow = acquireNow;
        }

        public PositionBase Position { get; }

        public bool AcquireNow { get; }

        public object TileLayerManager { get; set; }

        public ILayerGroup TargetGroup { get; set; }

        public object TileSetTemplate { get; set; }

        public string Name { get; set; }

        public Length Width { get; set; }

        public Length Height { get; set; }

        public int Rows { get; set; }

        public int Columns { get; set; }

        public Angle AreaRotation { get; set; }
    }
}

namespace Maps.Plugins.Services.Layers.DataCache
{
    public interface ILayerDataCache<T>
    {
        /// <summary>
        /// Null when the layer has none yet.
        /// </summary>
        T GetParameters(ILayer layer);

        T GetOrCreateParameters(ILayer layer);
    }

    /// <summary>
    /// One set of parameters per layer, kept in memory for the plug-in.
    /// </summary>
    public class VisibleLayerDataCache<T> : ILayerDataCache<T> where T : class, IAcquisitionParameters, new()
    {
        private readonly Dictionary<Guid, T> parameters = new Dictionary<Guid, T>();

        public VisibleLayerDataCache(Guid pluginGuid, IServiceLocator serviceLocator)
        {
        }

        public T GetParameters(ILayer layer)
        {
            lock (parameters)
            {
                parameters.TryGetValue(layer.Guid, out T found);
                return found;
            }
        }

        public T GetOrCreateParameters(ILayer layer)
        {
            lock (parameters)
            {
                if (!parameters.TryGetValue(layer.Guid, out T found))
                {
                    parameters[layer.Guid] = found = new T();
                }
                return found;
            }
        }
    }
}

namespace Maps.Plugins.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            OnDispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDispose(bool disposing)
        {
        }
    }

    public interface IMapsCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A named command; without a canExecute it is always enabled.
    /// </summary>
    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public MapsCommand(Action<object> execute, Func<bool> canExecute, string name)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            Name = name;
        }

        public MapsCommand(Action<object> execute, string name) : this(execute, () => true, name)
        {
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Maps.Plugins.ViewModels.Interfaces
{
    /// <summary>
    /// A settings tab as the host's settings window drives it.
    /// </summary>
    public interface ISettings
    {
        bool IsDirty { get; }

        bool IsValid { get; }

        void ImportSettings();

        ApplySettingsResult Apply();
    }

    public enum ApplySettingsResult
    {
        Success
    }
}

namespace UnifiedUI.Theme.Palettes
{
    /// <summary>
    /// Keys of the host theme's brushes.
    /// </summary>
    public static class UnifiedUIBrushes
    {
        public const string BasicGreenBrush = "BasicGreenBrush";
    }
}

namespace Maps.Common.Services
{
    /// <summary>
    /// The host's services, as the host sets them.
    /// </summary>
    public static class MapsServices
    {
        public static IServiceLocator Services { get; set; }

        public static T GetService<T>() where T : class
        {
            return Services?.GetService<T>();
        }
    }
}

namespace Maps.Common.Services.Logging
{
    public enum Originator
    {
        PlugInProcess
    }

    public interface ILoggingService
    {
        void LogInfo(string message, Originator originator);

        void LogWarning(string message, Originator originator, Exception exception);

        void LogError(string message, Originator originator, Exception exception);
    }
}
