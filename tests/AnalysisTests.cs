using Fei.Common.Quantities;
using Fei.Types;
using Maps.AvizoBridge.Plugin.Manager;
using Maps.AvizoBridge.Plugin.Manager.Analysis;
using Maps.AvizoBridge.Plugin.Manager.Services;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.AvizoBridge.Plugin.ViewModels;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.StandIns;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using Angle = Fei.Types.Angle;
using Length = Fei.Types.Length;

namespace Maps.AvizoBridge.Plugin.Tests
{
    /// <summary>
    /// The analysis command, and the sites found turned into layers.
    /// </summary>
    public class AnalysisTests
    {
        private static AvizoBridgeSettings Configured(string folder)
        {
            return new AvizoBridgeSettings { AvizoHost = "avizo-host", MapsHost = "maps-host", MapsHostSharedPath = folder, AvizoHostSharedPath = folder };
        }

        private static Length Nanometers(double value)
        {
            return new Length(value, LinearUnit.Nanometers);
        }

        [Fact]
        public void AnalysingALayerThatIsNoImageFailsWithItsReasonLoggedAndShown()
        {
            AvizoBridgeSettings settings = Configured(TestHost.NewFolder());
            var selection = new SelectionService { CurrentLayer = new Layer { DisplayName = "overview" } };
            var layerViewModel = new AvizoLayerViewModel(new AvizoProcessingService(settings, null, null, null), selection, settings);
            string output = TestHost.Console(() => layerViewModel.AnalyzeWithAvizoCommand.Execute(null));
            Assert.Contains("[Error] Exception while sending layer image to Avizo/Amira System.AggregateException", output);
            Assert.Contains("[Error] Exception while sending layer image to Avizo/Amira: ", output);
            Assert.Contains("layer overview is not a pyramid layer", output);
        }

        [Fact]
        public void TheCommandIsEnabledOnceTheServiceIsConfigured()
        {
            var settings = new AvizoBridgeSettings();
            var layerViewModel = new AvizoLayerViewModel(new AvizoProcessingService(settings, null, null, null), new SelectionService(), settings);
            Assert.False(layerViewModel.AnalyzeWithAvizoCommand.CanExecute(null));
            Assert.Equal("Avizo/Amira connection is not configured.", layerViewModel.AnalyzeWithAvizoToolTip);

            int asked = 0;
            layerViewModel.AnalyzeWithAvizoCommand.CanExecuteChanged += (sender, e) => asked++;
            AvizoBridgeSettings configured = Configured("/shared");
            settings.AvizoHost = configured.AvizoHost;
            settings.MapsHost = configured.MapsHost;
            settings.MapsHostSharedPath = configured.MapsHostSharedPath;
            settings.AvizoHostSharedPath = configured.AvizoHostSharedPath;
            Assert.Equal(4, asked);
            Assert.True(layerViewModel.AnalyzeWithAvizoCommand.CanExecute(null));
            Assert.Null(layerViewModel.AnalyzeWithAvizoToolTip);
        }

        /// <summary>
        /// Three sites in an image of 1000 x 600 pixels of 100 nm, centred at (1, 2) mm and turned
        /// by 90 degrees: areas without a microscope, tile sets with one, nothing when cancelled.
        /// </summary>
        [Theory]
        [InlineData(false, "")]
        [InlineData(true, "")]
        [InlineData(false, "cancel")]
        public void SitesFoundBecomeLayersInANewGroupBesideTheImage(bool microscopeConnected, string answer)
        {
            string folder = TestHost.NewFolder();
            var slide = (LayerGroup)TestHost.LayersManager.CreateGroup("slide", null);
            var layer = new ImageLayer
            {
                DisplayName = "image",
                WidthInPixels = 1000,
                HeightInPixels = 600,
                Width = new Fei.Common.Quantities.Length(100e-6),
                Height = new Fei.Common.Quantities.Length(60e-6),
                StagePosition = new StagePosition { X = Nanometers(1e6), Y = Nanometers(2e6), R = new Angle(Math.PI / 2) }
            };
            TestHost.LayersManager.Add(layer, slide);
            var cache = new VisibleLayerDataCache<AvizoLayerParameters>(PluginGuidHolder.Guid, null);
            var icons = new AvizoLayerIconProvider(cache);
            bool iconChanged = false;
            icons.StatusIconChanged += (sender, e) => iconChanged = e.Layer == layer;
            var annotations = new AnnotationManager();
            var creator = new BulkTilesetCreator(TestHost.LayersManager, new ConsoleDialogService(), new DispatcherService(), new MicroscopeManager { IsConnected = microscopeConnected }, annotations);
            var analysis = new AvizoAnalysis(Configured(folder), layer, creator, cache, icons);
            File.WriteAllText(Path.Combine(folder, "sites.csv"), "CenterX,CenterY,Width,Height\n500,300,10,20\n0,0,10,10\n1000,600,4,4\n");
            typeof(AvizoAnalysis).GetField("defaultVoxelSizeX", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(analysis, 100.0);

            var selected = new ManualResetEventSlim();
            EventHandler onSelected = (sender, e) => selected.Set();
            TestHost.Selection.CurrentLayerChanged += onSelected;
            TestHost.Console(() =>
            {
                typeof(AvizoAnalysis).GetMethod("ProcessResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analysis, new object[] { layer });
                Assert.True(selected.Wait(10000));
            }, answer);
            TestHost.Selection.CurrentLayerChanged -= onSelected;
            Assert.False(cache.GetParameters(layer).HasBeenProcessed);
            Assert.True(SpinWait.SpinUntil(() => iconChanged, 5000));

            var group = (LayerGroup)TestHost.Selection.CurrentLayer;
            if (answer == "cancel")
            {
                Assert.Null(group);
                Assert.Single(slide.Children);
                return;
            }
            Assert.Same(slide, TestHost.LayersManager.FindParent(group.Guid));
            Assert.Equal(new[]
            {
                new[] { 1e6, 2e6, 1000, 2000, 90 },
                new[] { 1e6 - 30000, 2e6 - 50000, 1000, 1000, 90 },
                new[] { 1e6 + 30000, 2e6 + 50000, 400, 400, 90 }
            }, group.Children.Cast<VisibleLayer>().Select(area => new[] { area.StagePosition.X, area.StagePosition.Y, area.Width, area.Height }
                .Select(length => length.GetValue(LinearUnit.Nanometers)).Concat(new[] { area.StagePosition.R.Radians * 180 / Math.PI }).Select(value => Math.Round(value, 3)).ToArray()));
            Assert.All(group.Children, child => Assert.Equal(microscopeConnected, child is TileSetLayer));
            Assert.All(group.Children, child => Assert.Equal(!microscopeConnected, child is AreaLayer area && annotations.CanServe(area)));
        }
    }
}
