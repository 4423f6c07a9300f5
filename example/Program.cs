using Maps.Common.Services;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.StandIns;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UnifiedUI.Theme.Palettes;

namespace Maps.AvizoBridge.Example
{
    /// <summary>
    /// The host's part, and no more: loads the plug-in through MEF, serves it the stand-in
    /// services, starts it, and shows what it registered.
    /// Usage: Example image-file (the image becomes the one image layer).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The Application must exist before its resources can be set.
            var application = new Application();
            application.Resources[UnifiedUIBrushes.BasicGreenBrush] = Brushes.Green;

            var layersManager = new LayersManagerService();
            // With a 1024 × 768 image, the layer below is 1024 × 100e-9 = 1.024e-4 m wide and
            // 7.68e-5 m high.
            BitmapFrame image = BitmapFrame.Create(new Uri(Path.GetFullPath(args[0])));
            layersManager.Add(new ImageLayer
            {
                DisplayName = Path.GetFileNameWithoutExtension(args[0]),
                FilePath = args[0],
                WidthInPixels = image.PixelWidth,
                HeightInPixels = image.PixelHeight,
                // 100 nm a pixel, centred on the stage's origin
                Width = new Fei.Common.Quantities.Length(image.PixelWidth * 100e-9),
                Height = new Fei.Common.Quantities.Length(image.PixelHeight * 100e-9),
                StagePosition = new StagePosition { X = new Fei.Types.Length(0, Fei.Types.LinearUnit.Meters), Y = new Fei.Types.Length(0, Fei.Types.LinearUnit.Meters), R = new Fei.Types.Angle(0) }
            });
            var selection = new SelectionService();
            var menus = new MenuPopulationService();
            var ui = new UIPopulationService();
            var services = new ServiceLocator();
            foreach (object service in new object[]
            {
                new ApplicationService(), new ConfigurationProvider(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings")),
                menus, ui, selection, layersManager, new ConsoleDialogService(), new DialogFactoryService(), new ConsoleLoggingService(),
                new DispatcherService(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher)), new MicroscopeManager(), new ImageDataService()
            })
            {
                services.Add(service);
            }
            // Sets the static locator before Initialize, so that lookups through MapsServices find
            // these same instances.
            MapsServices.Services = services;

            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "Maps.AvizoBridge.Plugin.dll");
            // GetExportedValue throws unless the catalog yields exactly one IPluginFactory export.
            IPluginFactory plugin = new CompositionContainer(catalog).GetExportedValue<IPluginFactory>();
            plugin.Initialize(services);

            // The window is built after Initialize because it reads the menus, actions and
            // controls that Initialize registered.
            application.Run(MainWindow(plugin.DisplayName, layersManager, selection, menus, ui));
        }

        private static Window MainWindow(string title, LayersManagerService layersManager, SelectionService selection, MenuPopulationService menus, UIPopulationService ui)
        {
            var panel = new DockPanel();
            // Calls the factory the plug-in registered under "menuBar", with no argument.
            var menuBar = menus.Addons["menuBar"](null);
            DockPanel.SetDock(menuBar, Dock.Top);
            panel.Children.Add(menuBar);

            // The layer list, with the image layer's context menu and the post-processing actions
            var layers = new ListBox { DisplayMemberPath = nameof(ILayer.DisplayName), ItemsSource = LayersManagerService.AllLayers(layersManager.Root).Skip(1).ToList() };
            // Calls the factory the plug-in registered under "imagePyramidLayerContextMenu".
            var contextAddon = (Menu)menus.Addons["imagePyramidLayerContextMenu"](null);
            var contextMenu = new ContextMenu { DataContext = contextAddon.DataContext };
            // Copies the items with ToList so the addon's collection can change during the loop.
            // Each item is removed before it is added, because a WPF element can have only one
            // logical parent. DataContext is copied so the items' bindings still resolve.
            foreach (object item in contextAddon.Items.Cast<object>().ToList())
            {
                contextAddon.Items.Remove(item);
                contextMenu.Items.Add(item);
            }
            layers.ContextMenu = contextMenu;
            layers.SelectionChanged += (sender, e) => selection.CurrentLayer = layers.SelectedItem as ILayer;
            selection.CurrentLayerChanged += (sender, e) =>
            {
                // Rebuilds the list on every selection change so layers the plug-in added appear.
                // Skip(1) drops the first entry AllLayers yields.
                layers.ItemsSource = LayersManagerService.AllLayers(layersManager.Root).Skip(1).ToList();
                layers.SelectedItem = selection.CurrentLayer;
            };
            var left = new DockPanel { Width = 260 };
            foreach (var action in ui.Actions)
            {
                var button = new Button { Content = action.Name, Command = action.Command, Background = action.Color, Margin = new Thickness(4) };
                button.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(action.ToolTip)) { Source = action });
                ToolTipService.SetShowOnDisabled(button, true);
                // Bottom-docked children stack upwards in the order added: with actions A then B,
                // B sits above A.
                DockPanel.SetDock(button, Dock.Bottom);
                left.Children.Add(button);
            }
            // Added last, the list fills the space the buttons leave, because a DockPanel
            // stretches its last child by default.
            left.Children.Add(layers);
            DockPanel.SetDock(left, Dock.Left);
            panel.Children.Add(left);

            // The settings tabs, applied by the host's button
            var tabs = new TabControl();
            foreach (var control in ui.Controls)
            {
                // Loads the stored values into the tab before it is shown.
                control.Settings.ImportSettings();
                var apply = new Button { Content = "Apply", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(10) };
                apply.Click += (sender, e) => control.Settings.Apply();
                tabs.Items.Add(new TabItem { Header = control.Header, Content = new StackPanel { Children = { control.View, apply } } });
            }
            // Added last, so the tabs fill the rest of the window.
            panel.Children.Add(tabs);
            return new Window { Title = title, Width = 900, Height = 500, Content = panel };
        }
    }
}
