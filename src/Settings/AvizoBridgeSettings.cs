/*
 * Stores the bridge connection settings: shared paths and host names on both sides, plus the image
 * encoding and format, persisted through data-contract or binary serialization. Each setter raises
 * PropertyChanged only when the value actually changes. AvizoPort is never stored; it is reset to
 * the default constant after deserialization.
 */
using Maps.AvizoBridge.Plugin.Interoperability;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Maps.AvizoBridge.Plugin.Settings
{
    /// <summary>
    /// Represent Maps.AvizoBridge.Plugin bridge settings.
    /// Saved on disk to configure the AvizoBridge connection in Maps.
    /// Contains.
    ///  - IP Addresses of hosts that are part of the connection
    ///  - Paths of the shared directory between Maps and the Avizo Station
    /// </summary>
    [DataContract(IsReference = true)]
    [System.Serializable]
    public class AvizoBridgeSettings : IAvizoBridgeSettings
    {
        #region Members

        /// <summary>
        /// Only fields marked DataMember are persisted, and neither port is among them.
        /// </summary>
        [DataMember]
        private string mapsHostSharedPath;

        [DataMember]
        private string avizoHostSharedPath;

        [DataMember]
        private string avizoHost;

        [DataMember]
        private string mapsHost;

        [DataMember]
        private AvizoImageEncoding encoding;

        [DataMember]
        private AvizoImageFormat format;

        #endregion

        #region Properties

        /// <inheritdoc />
        public string MapsHostSharedPath
        {
            get => mapsHostSharedPath;
            set
            {
                // An equal value returns early, so bindings get no change notification for an
                // assignment that changes nothing; every setter below follows the same pattern.
                if (mapsHostSharedPath == value)
                {
                    return;
                }

                mapsHostSharedPath = value;
                OnPropertyChanged(nameof(MapsHostSharedPath));
            }
        }

        /// <inheritdoc />
        public string AvizoHostSharedPath
        {
            get => avizoHostSharedPath;
            set
            {
                if (avizoHostSharedPath == value)
                {
                    return;
                }

                avizoHostSharedPath = value;
                OnPropertyChanged(nameof(AvizoHostSharedPath));
            }
        }

        /// <inheritdoc />
        public string AvizoHost
        {
            get => avizoHost;
            set
            {
                if (avizoHost == value)
                {
                    return;
                }

                avizoHost = value;
                OnPropertyChanged(nameof(AvizoHost));
            }
        }

        /// <summary>
        /// Excluded from serialization and set only privately, so its only sources are the
        /// initializer and the deserialization callback.
        /// </summary>
        [IgnoreDataMember]
        public int AvizoPort { get; private set; } = AvizoConstants.DefaultAvizoPort;

        /// <summary>
        /// A fixed value that is neither a data member nor settable.
        /// </summary>
        public int MapsPort => 12346;

        /// <inheritdoc />
        public string MapsHost
        {
            get => mapsHost;
            set
            {
                if (mapsHost == value)
                {
                    return;
                }

                mapsHost = value;
                OnPropertyChanged(nameof(MapsHost));
            }
        }

        /// <inheritdoc />
        public AvizoImageEncoding Encoding
        {
            get => encoding;
            set
            {
                if (encoding == value)
                {
                    return;
                }

                encoding = value;
                OnPropertyChanged(nameof(Encoding));
            }
        }

        /// <inheritdoc />
        public AvizoImageFormat Format
        {
            get => format;
            set
            {
                if (format == value)
                {
                    return;
                }

                format = value;
                OnPropertyChanged(nameof(Format));
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Excluded from binary serialization so that handlers subscribed to the settings are not
        /// persisted with them.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Serialization machinery
        /// <summary>
        /// Serializers that skip constructors and field initializers, as DataContractSerializer
        /// does, would leave AvizoPort at 0. This callback runs after every deserialization and
        /// turns such a 0 back into AvizoConstants.DefaultAvizoPort.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedAvizoPort(StreamingContext context)
        {
            // might not be serialized correctly, so force it
            if (AvizoPort != AvizoConstants.DefaultAvizoPort)
            {
                AvizoPort = AvizoConstants.DefaultAvizoPort;
            }
        }
        #endregion
    }
}
