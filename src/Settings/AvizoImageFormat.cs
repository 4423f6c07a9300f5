/*
 * File formats for exported images; AvizoAnalysis takes its encoder and file extension from the
 * chosen value.
 */
using Maps.AvizoBridge.Plugin.Properties;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Maps.AvizoBridge.Plugin.Settings
{
    [DataContract]
    public enum AvizoImageFormat
    {
        [EnumMember]
        [Description(nameof(Resources.Enum_AvizoImageFormat_BMP))]
        Bmp,

        [EnumMember]
        [Description(nameof(Resources.Enum_AvizoImageFormat_TIFF))]
        Tiff
    }
}
