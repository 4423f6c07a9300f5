// Stand-in for the library shared by the host's Avizo/Amira bridges (Maps.Avizo.Common), written
// from the plug-in's calls: the factory registry, the common settings, the exchange protocol, the
// sites file reader, the image export and the creation of layers from the sites found.
using Fei.Types;
using Maps.Avizo.Common.Interfaces;
using Maps.Avizo.Common.Locator;
using Maps.Avizo.Common.Types;
using Maps.Common.TcpConnection.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Maps.Avizo.Common.Locator
{
    /// <summary>
    /// Registry of factories: each request runs the registered delegate again.
    /// </summary>
    public sealed class FactoryLocator
    {
        private readonly ConcurrentDictionary<Type, Func<object>> factories = new ConcurrentDictionary<Type, Func<object>>();

        public static FactoryLocator Current { get; } = new FactoryLocator();

        public void RegisterService<T>(Func<T> factory) where T : class
        {
            factories[typeof(T)] = factory;
        }

        /// <summary>
        /// A new instance from the registered delegate, or null when none is registered.
        /// </summary>
        public T GetService<T>() where T : class
        {
            return factories.TryGetValue(typeof(T), out Func<object> factory) ? (T)factory() : null;
        }
    }
}

namespace Maps.Avizo.Common.Interfaces
{
    /// <summary>
    /// Hosts and shared folder of both sides, and the port the remote program listens on.
    /// </summary>
    public interface IAvizoSettings
    {
        string AvizoHost { get; set; }

        string MapsHost { get; set; }

        /// <summary>
        /// The shared folder as the remote host names it.
        /// </summary>
        string AvizoHostSharedPath { get; set; }

        /// <summary>
        /// The shared folder as this machine names it.
        /// </summary>
        string MapsHostSharedPath { get; set; }

        int AvizoPort { get; }
    }

    public interface IExchangeProtocol
    {
        /// <summary>
        /// Whether the remote port accepts a connection within the timeout, in seconds.
        /// </summary>
        bool CanConnectToAvizo(CancellationToken cancelToken, int timeout);

        /// <summary>
        /// Whether both shared folder settings name the same folder, answered within the timeout, in seconds.
        /// </summary>
        bool AreSharedFolderCompatible(int timeout);

        /// <summary>
        /// Runs both tests; the message says which failed, or that the connection is ready.
        /// </summary>
        bool IsConnectionReady(out string message, bool withPortforwarding = false);
    }

    public interface IAvizoLayersCreator
    {
        /// <summary>
        /// Adds a layer per area in a new group of the parent, and returns the group.
        /// </summary>
        ILayer AddLayers(IVisibleLayer inputLayer, IList<AvizoAreaOfInterest> areas, ILayerGroup parentNewLayer, string patternLayerName);
    }
}

namespace Maps.Avizo.Common.Types
{
    /// <summary>
    /// An area found in an image: centre and corners relative to the image's centre, y upwards.
    /// </summary>
    public class AvizoAreaOfInterest
    {
        public PointLength Center { get; set; }

        public PointLength CornerTopRight { get; set; }

        public PointLength CornerBottomRight { get; set; }

        public PointLength CornerTopLeft { get; set; }

        public Angle Rotation { get; set; }
    }
}

namespace Maps.Avizo.Common.Helpers
{
    public static class AvizoAppHelper
    {
        /// <summary>
        /// The path with forward slashes, braced so that Tcl reads it as one word.
        /// </summary>
        public static string UpdatePathFormat(string path)
        {
            return "{" + path.Replace('\\', '/') + "}";
        }
    }

    /// <summary>
    /// Reads the sites file that the remote program writes: a header naming the columns, then a
    /// site per line, in voxels.
    /// </summary>
    public static class MeasureFileReader
    {
        public enum Column
        {
            CenterX,
            CenterY,
            Width,
            Height
        }

        /// <summary>
        /// Voxels times the voxel size give lengths in the unit; an empty area size is read from
        /// the file.
        /// </summary>
        public static IList<AvizoAreaOfInterest> LoadAOIsFrom(string path, char separator, Length imageWidth, Length imageHeight,
            Length areaWidth, Length areaHeight, double voxelSize, LinearUnit unit)
        {
            string[] lines = File.ReadAllLines(path).Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
            List<string> header = lines[0].Split(separator).Select(name => name.Trim()).ToList();
            int[] index = Enum.GetNames(typeof(Column)).Select(name => header.IndexOf(name)).ToArray();
            double halfImageWidth = imageWidth.GetValue(unit) / 2, halfImageHeight = imageHeight.GetValue(unit) / 2;
            PointLength Point(double px, double py) => new PointLength(new Length(px, unit), new Length(py, unit));
            var areas = new List<AvizoAreaOfInterest>();
            foreach (string line in lines.Skip(1))
            {
                string[] cells = line.Split(separator);
                double Read(Column column) => double.Parse(cells[index[(int)column]], CultureInfo.InvariantCulture) * voxelSize;

                double x = Read(Column.CenterX) - halfImageWidth;
                double y = halfImageHeight - Read(Column.CenterY);
                double halfWidth = (areaWidth.IsEmpty ? Read(Column.Width) : areaWidth.GetValue(unit)) / 2;
                double halfHeight = (areaHeight.IsEmpty ? Read(Column.Height) : areaHeight.GetValue(unit)) / 2;
                areas.Add(new AvizoAreaOfInterest
                {
                    Center = Point(x, y),
                    CornerTopLeft = Point(x - halfWidth, y + halfHeight),
                    CornerTopRight = Point(x + halfWidth, y + halfHeight),
                    CornerBottomRight = Point(x + halfWidth, y - halfHeight),
                    Rotation = new Angle(0)
                });
            }
            return areas;
        }
    }

    public static class ImageLayerHelper
    {
        /// <summary>
        /// The largest image a bitmap holds.
        /// </summary>
        public const long MaxPixels = 67108863;

        /// <summary>
        /// Writes the layer's image in the pixel format with the encoder; throws
        /// InvalidOperationException for an image past <see cref="MaxPixels"/>.
        /// </summary>
        public static void SettingUpFilesForAvizo(IImageDataService imageDataService, IImageLayer layer, BitmapEncoder encoder,
            string path, PixelFormat pixelFormat, BitmapPalette palette)
        {
            if ((long)layer.WidthInPixels * layer.HeightInPixels > MaxPixels)
            {
                throw new InvalidOperationException($"{layer.DisplayName} has more than {MaxPixels} pixels.");
            }
            encoder.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(imageDataService.GetImage(layer), pixelFormat, palette, 0)));
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }

    /// <summary>
    /// The tests of the link with the remote program: its port, and the shared folder seen from
    /// both sides.
    /// </summary>
    public abstract class BaseExchangeProtocol<T> : IExchangeProtocol where T : IAvizoSettings
    {
        /// <summary>
        /// Seconds given to each test by <see cref="IsConnectionReady"/>.
        /// </summary>
        private const int ReadyTimeout = 2;

        protected readonly string avizoAppName;
        protected readonly T settings;
        protected readonly ITcpConnectionFactory tcpConnectionFactory;

        protected BaseExchangeProtocol(string appName, T settings)
        {
            avizoAppName = appName;
            this.settings = settings;
            tcpConnectionFactory = FactoryLocator.Current.GetService<ITcpConnectionFactory>();
        }

        public bool CanConnectToAvizo(CancellationToken cancelToken, int timeout)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(settings.AvizoHost, settings.AvizoPort).Wait(timeout * 1000, cancelToken);
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a probe file through this machine's path and asks the remote host whether it
        /// sees it through its own; the probe is removed afterwards.
        /// </summary>
        public bool AreSharedFolderCompatible(int timeout)
        {
            string probeName = "probe-" + Guid.NewGuid().ToString("N");
            string probePath = Path.Combine(settings.MapsHostSharedPath, probeName);
            File.WriteAllText(probePath, avizoAppName);
            try
            {
                using (ITcpConnection connection = tcpConnectionFactory.CreateTcpConnection(settings.AvizoHost, settings.AvizoPort))
                {
                    int mapsPort = connection.StartListening();
                    connection.SendData("app send [file exists [file join {0} {1}]] {2} {3};",
                        AvizoAppHelper.UpdatePathFormat(settings.AvizoHostSharedPath), probeName, settings.MapsHost, mapsPort);
                    DateTime deadline = DateTime.UtcNow.AddSeconds(timeout);
                    string message = null;
                    while (DateTime.UtcNow < deadline && !connection.TryReceiveMessage(out message))
                    {
                    }
                    return message?.Trim() == "1";
                }
            }
            finally
            {
                File.Delete(probePath);
            }
        }

        /// <summary>
        /// withPortforwarding is not used: replies come to the Maps host as set.
        /// </summary>
        public virtual bool IsConnectionReady(out string message, bool withPortforwarding = false)
        {
            bool ready = false;
            if (!CanConnectToAvizo(CancellationToken.None, ReadyTimeout))
            {
                message = $"Connection to {avizoAppName} at {settings.AvizoHost}:{settings.AvizoPort} failed.";
            }
            else if (!AreSharedFolderCompatible(ReadyTimeout))
            {
                message = $"Shared folders of Maps and {avizoAppName} host are not identical.";
            }
            else
            {
                message = $"Connection to {avizoAppName} is ready.";
                ready = true;
            }
            return ready;
        }
    }
}

namespace Maps.Avizo.Common
{
    /// <summary>
    /// Turns the areas found in an image layer into area layers on the stage, in a new group.
    /// </summary>
    public class BaseAvizoLayersCreator : IAvizoLayersCreator
    {
        protected readonly ILayersManagerService layersManagerService;
        private readonly IAnnotationManager annotationManager;
        private readonly LinearUnit unit;

        public BaseAvizoLayersCreator(ILayersManagerService layersManagerService, IAnnotationManager annotationManager, LinearUnit unit)
        {
            this.layersManagerService = layersManagerService;
            this.annotationManager = annotationManager;
            this.unit = unit;
        }

        /// <summary>
        /// Each area is turned by the input layer's rotation and moved to its stage position.
        /// </summary>
        public virtual ILayer AddLayers(IVisibleLayer inputLayer, IList<AvizoAreaOfInterest> areas, ILayerGroup parentNewLayer, string patternLayerName)
        {
            ILayerGroup group = layersManagerService.CreateGroup($"{patternLayerName} ({inputLayer.DisplayName})", parentNewLayer);
            double rotation = inputLayer.StagePosition.R?.Radians ?? 0;
            double x0 = inputLayer.StagePosition.X.GetValue(unit), y0 = inputLayer.StagePosition.Y.GetValue(unit);
            double cos = Math.Cos(rotation), sin = Math.Sin(rotation);
            foreach (AvizoAreaOfInterest area in areas)
            {
                double x = area.Center.X.GetValue(unit), y = area.Center.Y.GetValue(unit);
                var center = new PointLength(new Length(x0 + x * cos - y * sin, unit), new Length(y0 + x * sin + y * cos, unit));
                CreateLayerFrom(inputLayer, group, patternLayerName, center, Distance(area.CornerTopLeft, area.CornerTopRight),
                    Distance(area.CornerTopRight, area.CornerBottomRight), new Angle(rotation + (area.Rotation?.Radians ?? 0)));
            }
            return group;
        }

        /// <summary>
        /// Makes an area layer through the layers manager for the annotation manager; the name is
        /// taken as it is.
        /// </summary>
        protected virtual ILayer CreateLayerFrom(IVisibleLayer inputLayer, ILayerGroup parentNewLayer, string patternLayerName,
            PointLength transformedOriginPoint, Length transformedWidth, Length transformedHeight, Angle newLayerRotation,
            bool checkDisplayName = true)
        {
            return layersManagerService.CreateAreaLayer(annotationManager, parentNewLayer, patternLayerName, transformedOriginPoint,
                transformedWidth, transformedHeight, newLayerRotation);
        }

        private Length Distance(PointLength from, PointLength to)
        {
            double dx = to.X.GetValue(unit) - from.X.GetValue(unit), dy = to.Y.GetValue(unit) - from.Y.GetValue(unit);
            return new Length(Math.Sqrt(dx * dx + dy * dy), unit);
        }
    }
}

namespace Maps.Avizo.Common.ViewModels
{
    /// <summary>
    /// A value the settings refuse.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Settings tab for the hosts and shared folders.
    /// </summary>
    public abstract class SettingsViewModel : ViewModelBase, ISettings
    {
        private readonly IAvizoSettings settings;
        private string mapsSharedFolder;
        private string avizoSharedFolder;
        private string avizoIpAddress;
        private string mapsIpAddress;
        private bool isDirty;

        protected SettingsViewModel(IAvizoSettings settings)
        {
            this.settings = settings;
        }

        public string MapsSharedFolder
        {
            get => mapsSharedFolder;
            set => SetField(ref mapsSharedFolder, value, nameof(MapsSharedFolder));
        }

        public string AvizoSharedFolder
        {
            get => avizoSharedFolder;
            set => SetField(ref avizoSharedFolder, value, nameof(AvizoSharedFolder));
        }

        public string AvizoIpAddress
        {
            get => avizoIpAddress;
            set => SetField(ref avizoIpAddress, value, nameof(AvizoIpAddress));
        }

        public string MapsIpAddress
        {
            get => mapsIpAddress;
            set => SetField(ref mapsIpAddress, value, nameof(MapsIpAddress));
        }

        /// <summary>
        /// Both hosts are needed to test the connection.
        /// </summary>
        public bool CanVerifyConnection => !string.IsNullOrWhiteSpace(AvizoIpAddress) && !string.IsNullOrWhiteSpace(MapsIpAddress);

        public bool IsDirty
        {
            get => isDirty;
            set
            {
                isDirty = value;
                OnPropertyChanged(nameof(IsDirty));
            }
        }

        public virtual bool IsValid => CanVerifyConnection && !string.IsNullOrWhiteSpace(MapsSharedFolder) && !string.IsNullOrWhiteSpace(AvizoSharedFolder);

        /// <summary>
        /// Tells the settings window that what the tab can do has changed.
        /// </summary>
        protected void OnAreSettingsChanged()
        {
            OnPropertyChanged(nameof(CanVerifyConnection));
        }

        public virtual ApplySettingsResult Apply()
        {
            settings.MapsHostSharedPath = MapsSharedFolder;
            settings.AvizoHostSharedPath = AvizoSharedFolder;
            settings.AvizoHost = AvizoIpAddress;
            settings.MapsHost = MapsIpAddress;
            IsDirty = false;
            return ApplySettingsResult.Success;
        }

        public virtual void ImportSettings()
        {
            MapsSharedFolder = settings.MapsHostSharedPath;
            AvizoSharedFolder = settings.AvizoHostSharedPath;
            AvizoIpAddress = settings.AvizoHost;
            MapsIpAddress = settings.MapsHost;
            IsDirty = false;
        }

        private void SetField(ref string field, string value, string propertyName)
        {
            field = value;
            IsDirty = true;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(IsValid));
            OnAreSettingsChanged();
        }
    }
}
