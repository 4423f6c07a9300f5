using Maps.Plugins.Interfaces;
using System;

namespace Maps.AvizoBridge.Plugin.Manager
{
    /// <summary>
    /// Implementation of IAnnotationManager interface to create annotation layer on slide
    /// </summary>
    public class AnnotationManager : IAnnotationManager
    {
        #region IPluginDescriptor

        /// <summary>
        /// Provides a unique Guid for this module.
        /// </summary>
        public Guid PluginGuid => PluginGuidHolder.Guid;

        /// <summary>
        /// A display name for this module.
        /// </summary>
        public string DisplayName => "Annotation Manager";

        /// <summary>
        /// Sample display name, prefix added to the generated name
        /// </summary>
        public string AnnotationDefaultName => "Avizo Annotation";

        #endregion
        /// <summary>
        /// Indicates wether the plug-in will create the annotation.
        /// </summary>
        /// <param name="layer">the layer to check</param>
        /// <returns>true, if the layer belongs to this plug-in</returns>
        public bool CanServe(IAnnotationLayer layer)
        {
            // A layer belongs to this plug-in only when its Guid equals the shared plug-in Guid.
            return layer.PluginGuid == PluginGuid;
        }

        #region IAnnotationManager

        /// <summary>
        /// Set the layer created by this plugin
        /// </summary>
        /// <returns>
        /// true, if the layer belongs to this plug-in, this way the layer will be chosen for the visible annotation.
        /// </returns>
        public bool OnCreateNewAnnotationLayer(IAnnotationLayer layer)
        {
            // Returning true makes the new layer the visible annotation layer; layers owned by
            // other plug-ins are refused.
            return layer.PluginGuid == PluginGuid;
        }
        #endregion
    }
}
