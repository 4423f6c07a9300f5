using System;

namespace Maps.AvizoBridge.Plugin.Manager
{
    /// <summary>
    /// Every component of the plug-in shares this Guid; it is compared to decide which layers
    /// belong to the plug-in.
    /// </summary>
    public static class PluginGuidHolder
    {
        // the actual plugin Guid to be used in a production environment
        public static readonly Guid Guid = new Guid("{1DB6B99D-2346-413C-B8B3-783362631CE4}");
    }
}
