/*
 * Pixel encodings for images sent to Avizo/Amira, serializable by data contract. Each Description
 * holds a resource entry name, not display text.
 */
using Maps.AvizoBridge.Plugin.Properties;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Maps.AvizoBridge.Plugin.Settings
{
    [DataContract]
    public enum AvizoImageEncoding
    {
        [EnumMember]
        [Description(nameof(Resources.Enum_AvizoImageEncoding_RGBA8))]
        RGBA8,

        [EnumMember]
        [Description(nameof(Resources.Enum_AvizoImageEncoding_Gray8))]
        Gray8,

        [EnumMember]
        [Description(nameof(Resources.Enum_AvizoImageEncoding_Gray16))]
        Gray16
    }
}
