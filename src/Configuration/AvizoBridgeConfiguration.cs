using System.Configuration;

namespace Maps.AvizoBridge.Plugin.Configuration
{
    /// <summary>
    /// Provides access to the application/plugin-specific settings.
    /// </summary>
    public sealed class AvizoBridgeConfiguration
    {
        /// <summary>
        /// Gets the current global configuration.
        /// </summary>
        public static AvizoBridgeConfiguration Current { get; private set; }

        /// <summary>
        /// Initializes the <see cref="AvizoBridgeConfiguration"/> type and the <see cref="Current"/> property.
        /// </summary>
        static AvizoBridgeConfiguration()
        {
            Current = new AvizoBridgeConfiguration();
        }

        /// <summary>Gets a value indicating whether the plugin is enabled.</summary>
        /// <remarks>This setting only affects code inside this plugin; other plugins are not affected.</remarks>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Prevents a default instance of the <see cref="AvizoBridgeConfiguration"/> class from being created.
        /// </summary>
        private AvizoBridgeConfiguration()
        {
            InitConfiguration();
        }

        /// <summary>
        /// Initializes the configuration properties by reading application settings.
        /// </summary>
        private void InitConfiguration()
        {
            // Reads appSettings from the plugin assembly's own config file, not from the host
            // executable's.
            var appSettings = (AppSettingsSection)ConfigurationManager.OpenExeConfiguration(
                GetType().Assembly.Location).GetSection("appSettings");

            // An entry that is missing, empty or not a boolean leaves the plugin disabled.
            if (bool.TryParse(appSettings.Settings["Enabled"]?.Value, out bool isEnabled))
            {
                IsEnabled = isEnabled;
            }
        }
    }
}
