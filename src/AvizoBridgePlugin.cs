/*
 * Connects the Avizo/Amira bridge to the host application. When the bridge configuration is
 * enabled and the host is not an offline viewer, Initialize registers client factories, loads or
 * creates the stored settings, and builds the layer icon provider, processing service, menu
 * addons, post-processing action and settings tab around one shared settings object. Each
 * PropertyChanged raised by that settings object stores it again through the configuration
 * provider. The icon provider and processing service are kept in an internal list that the
 * IServiceLocator members search by type, so those lookups find nothing until Initialize has run
 * with the UI enabled.
 */
using Maps.AvizoBridge.Plugin.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Avizo.Common.Locator;
using Maps.AvizoBridge.Plugin.Factories;
using Maps.AvizoBridge.Plugin.Factories.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Manager;
using Maps.AvizoBridge.Plugin.Manager.Services;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.AvizoBridge.Plugin.ViewModels;
using Maps.AvizoBridge.Plugin.Views;
using Maps.Common;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.Interfaces.Controls;
using System.Linq;
using System.Reflection;
using UnifiedUI.Theme.Palettes;
using Maps.Common.TcpConnection.Factories;
using Maps.Common.TcpConnection.Interfaces;

namespace Maps.AvizoBridge.Plugin
{
    /// <summary>
    /// InheritedExport makes MEF export this class and any subclass as IPluginFactory, and the
    /// second export lets the concrete type be imported directly.
    /// </summary>
    [InheritedExport(typeof(IPluginFactory)), Export(typeof(AvizoBridgePlugin))]
    public class AvizoBridgePlugin : IPluginFactory, IServiceLocator, IPluginDescriptor, IWorkflowFactory, IDisposable
    {
        /// <summary>
        /// Services exposed through GetService and GetServices, searched in insertion order; only
        /// the UI branch of Initialize fills it.
        /// </summary>
        private readonly List<object> pluginList = new List<object>();
        private AvizoBridgeSettings avizoBridgeSettings;
        /// <summary>
        /// Kept so the PropertyChanged handler can store the settings; the handler is attached only
        /// in the UI branch, after this is assigned.
        /// </summary>
        private IConfigurationProvider configurationProvider;
        /// <summary>
        /// Held so OnDispose can dispose it; it stays null when the UI was not built.
        /// </summary>
        private PluginMainMenuViewModel pluginMainMenuViewModel;

        #region IPlugin Implementation

        /// <summary>
        /// Host entry point; it always builds the UI.
        /// </summary>
        public void Initialize(IServiceLocator serviceFactory)
        {
            Initialize(serviceFactory, true);
        }
        /// <summary>
        /// With initializeUI false, the factories are registered and the configuration provider is
        /// fetched, but no services, views or settings are created and pluginList stays empty.
        /// </summary>
        public void Initialize(IServiceLocator serviceFactory, bool initializeUI)
        {
            var applicationService = serviceFactory.GetService<IApplicationService>();
            // All three conditions must hold, or the method does nothing, including factory
            // registration.
            if (AvizoBridgeConfiguration.Current.IsEnabled && applicationService != null && !applicationService.IsOfflineViewer)
            {
                // Registration comes first so FactoryLocator can later resolve the client factory,
                // as AvizoSettingsViewModel.VerifyConnection does.
                RegisterFactories();

                configurationProvider = serviceFactory.GetService<IConfigurationProvider>();
                var menuPopulationService = serviceFactory.GetService<IMenuPopulationService>();
                var selectionService = serviceFactory.GetService<ISelectionService>();
                var uiPopulationService = serviceFactory.GetService<IUIPopulationService>();
                var layersManagerService = serviceFactory.GetService<ILayersManagerService>();
                var dialogService = serviceFactory.GetService<IDialogService>();
                var dispatcherService = serviceFactory.GetService<IDispatcherService>();
                // A new annotation manager, passed only to the tileset creator below.
                IAnnotationManager annotationManager = new AnnotationManager();
                var microscopeManagers = serviceFactory.GetServices<IMicroscopeManager>();
                IMicroscopeManager microscopeManager = null;
                // Takes the first connected microscope manager in enumeration order.
                foreach (IMicroscopeManager manager in microscopeManagers)
                {
                    if (manager.IsConnected)
                    {
                        microscopeManager = manager;
                        break;
                    }
                }
                    
                // Falls back to the first registered manager when none is connected; it stays null
                // when there are none, and BulkTilesetCreator receives that null.
                if (microscopeManager == null && microscopeManagers.Any())
                    microscopeManager = microscopeManagers.First();

                if (initializeUI)
                {
                    // One cache instance is shared by the icon provider and the processing
                    // service, so both see the same visible-layer parameters.
                    VisibleLayerDataCache<AvizoLayerParameters> visibleAvizoLayerDataCache = new VisibleLayerDataCache<AvizoLayerParameters>(PluginGuid, serviceFactory);
                    AvizoLayerIconProvider avizoLayerIconProvider = new AvizoLayerIconProvider(visibleAvizoLayerDataCache);
                    pluginList.Add(avizoLayerIconProvider);

                    // PluginGuidHolder.Guid is also what PluginGuid returns, so the stored
                    // settings and all UI registrations share one key.
                    configurationProvider.Register(PluginGuidHolder.Guid, "AvizoBridge");
                    avizoBridgeSettings = configurationProvider.GetSettings<AvizoBridgeSettings>(PluginGuidHolder.Guid);
                    // On first run no settings are stored yet, so defaults are created and stored
                    // at once.
                    if (avizoBridgeSettings == null)
                    {
                        avizoBridgeSettings = new AvizoBridgeSettings();
                        configurationProvider.StoreSettings(PluginGuidHolder.Guid, avizoBridgeSettings);
                    }
                    // The same settings instance goes to every view model and service below, so
                    // any PropertyChanged it raises is stored through this handler.
                    avizoBridgeSettings.PropertyChanged += AvizoBridgeSettings_PropertyChanged;

                    pluginMainMenuViewModel = new PluginMainMenuViewModel(serviceFactory, avizoBridgeSettings);
                    // The factory builds a new menu view on each call, but every view shares the
                    // single main-menu view model.
                    menuPopulationService.RegisterMenuAddon("menuBar", PluginGuidHolder.Guid, e => { return new PluginMainMenu() { DataContext = pluginMainMenuViewModel }; });

                    BulkTilesetCreator creator = new BulkTilesetCreator(layersManagerService, dialogService, dispatcherService, microscopeManager, annotationManager);
                    // The processing service gets the same settings, cache and icon provider;
                    // adding it to pluginList makes GetService<IAvizoProcessingService> return it.
                    IAvizoProcessingService avizoService = new AvizoProcessingService(avizoBridgeSettings, creator, visibleAvizoLayerDataCache, avizoLayerIconProvider);
                    pluginList.Add(avizoService);

                    AvizoLayerViewModel avizoLayerVM = new AvizoLayerViewModel(avizoService, selectionService, avizoBridgeSettings);
                    // The action uses the layer view model's command and tooltip delegate and
                    // applies to IImageLayer layers. Its color is the theme's basic green brush,
                    // or red if that lookup yields no brush.
                    PostProcessingAction analyzeWithAvizoAction = new PostProcessingAction("Avizo/Amira",
                        avizoLayerVM.AnalyzeWithAvizoCommand, GetColorFromResources(UnifiedUIBrushes.BasicGreenBrush),
                        typeof(IImageLayer), avizoLayerVM.GenerateAnalyzeWithAvizoToolTip);
                    analyzeWithAvizoAction.Initialize();
                    uiPopulationService.AddAction(analyzeWithAvizoAction);

                    // The image pyramid context menu shares the same layer view model as the
                    // post-processing action, so both show one command state.
                    menuPopulationService.RegisterMenuAddon("imagePyramidLayerContextMenu", PluginGuidHolder.Guid, e => { return new AvizoLayerContextMenu() { DataContext = avizoLayerVM }; });

                    // Add a settings tab for this
                    var avizoSettingsView = new AvizoSettingsView();
                    // This view model edits the shared settings object; its Apply writes encoding
                    // and format back into it.
                    var avizoSettingsVM = new AvizoSettingsViewModel(dialogService, avizoBridgeSettings);
                    avizoSettingsView.DataContext = avizoSettingsVM;
                    uiPopulationService.AddControl(new SettingsTabControlPlugin(avizoSettingsView, PluginGuid, "Avizo/Amira", avizoSettingsVM));

                }
            }
        }

        /// <summary>
        /// Registers creation delegates for the analysis, client and TCP connection factories with
        /// the shared FactoryLocator.
        /// </summary>
        private void RegisterFactories()
        {
            FactoryLocator.Current.RegisterService<IAvizoAnalysisFactory>(() => { return new AvizoAnalysisFactory(); });
            FactoryLocator.Current.RegisterService<IAvizoClientFactory>(() => { return new AvizoClientFactory(); });
            FactoryLocator.Current.RegisterService<ITcpConnectionFactory>(() => { return new TcpConnectionFactory(); });
        }

        public void Close()
        {
        }

        /// <summary>
        /// Always reports active, even when Initialize skipped setup because the bridge is
        /// disabled.
        /// </summary>
        public bool Active
        {
            get { return true; }
        }

        public string DisplayName
        {
            get { return "Avizo Bridge"; }
        }

        public Guid PluginGuid
        {
            get { return PluginGuidHolder.Guid; }
        }

        /// <summary>
        /// Reads the version of the assembly that contains this plugin.
        /// </summary>
        public Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public IApplicationState DefaultState
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the first pluginList entry assignable to T, or null. For example,
        /// GetService&lt;object&gt;() yields the icon provider because it was added before the
        /// processing service.
        /// </summary>
        public T GetService<T>() where T : class
        {
            var plugin = default(T);
            foreach (var service in pluginList)
            {
                if (service is T)
                {
                    plugin = service as T;
                    break;
                }
            }
            return plugin;
        }

        /// <summary>
        /// Collects every assignable entry in insertion order; when nothing matches it returns an
        /// empty list, not null.
        /// </summary>
        public IEnumerable<T> GetServices<T>() where T : class
        {
            List<T> plugins = new List<T>();
            foreach (var service in pluginList)
            {
                if (service is T)
                {
                    plugins.Add(service as T);
                }
            }
            return plugins;
        }

        /// <summary>
        /// Stores the whole settings object, not only the changed property, each time any property
        /// changes.
        /// </summary>
        private void AvizoBridgeSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            configurationProvider.StoreSettings(PluginGuidHolder.Guid, avizoBridgeSettings);
        }

        #endregion //IPlugin Implementation
        #region IWorkflowFactory Implementation
        /// <summary>
        /// No workflows are contributed; each call returns a new empty list.
        /// </summary>
        public IList<IWorkflow> GetWorkflows()
        {
            return new List<IWorkflow>();
        }

        public void InitializeWorkflows(IWorkflowCreator creator)
        {
        }
        #endregion

        #region Private Helper Method
        /// <summary>
        /// Looks the brush key up in the current WPF application's resources.
        /// </summary>
        private System.Windows.Media.SolidColorBrush GetColorFromResources(string colorName)
        {
            var colorFromResources = System.Windows.Application.Current.FindResource(colorName) as System.Windows.Media.SolidColorBrush;
            // FindResource throws when the key is missing, so this red fallback covers a resource
            // that exists but is not a SolidColorBrush.
            if (colorFromResources != null)
                return colorFromResources;
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }
        #endregion

        #region Disposable Support
        /// <summary>
        /// Guards Dispose so OnDispose(true) runs at most once.
        /// </summary>
        private bool disposed;
        public bool IsDisposed
        {
            get
            {
                return this.disposed;
            }
        }

        public void Dispose()
        {
            if(!disposed)
            {
                this.OnDispose(true);
                this.disposed = true;
                // After cleanup, suppressing finalization keeps the finalizer from calling
                // OnDispose again.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Only the main-menu view model is released, and only on the explicit Dispose path; the
        /// finalizer path does nothing here.
        /// </summary>
        protected virtual void OnDispose(bool disposing)
        {
            if (disposing)
            {
                pluginMainMenuViewModel?.Dispose();
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called.
        /// </summary>
        ~AvizoBridgePlugin()
        {
            this.OnDispose(false);
        }
        #endregion //Disposable Support
    }
}
