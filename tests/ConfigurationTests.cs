/*
 * Checks that AvizoBridgeConfiguration.Current reports the plug-in as enabled.
 */
using Maps.AvizoBridge.Plugin.Configuration;
using Xunit;

namespace Maps.AvizoBridge.Plugin.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void PluginIsEnabledByItsShippedConfigFile()
        {
            Assert.True(AvizoBridgeConfiguration.Current.IsEnabled);
        }
    }
}
