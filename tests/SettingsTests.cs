/*
 * Exercises the settings tab's validation and dirty tracking, and the path from an applied edit to
 * the configuration provider's stored values. TestHost.SettingsTab builds the tab over an
 * AvizoBridgeSettings object and imports it; the tests then set tab properties and check IsValid,
 * IsDirty and PropertyChanged. Storage is checked by wiring a bare AvizoBridgePlugin to a provider
 * on a temporary folder and reading the values back through a second provider.
 */
using Maps.Avizo.Common.ViewModels;
using Maps.AvizoBridge.Plugin.Manager;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.AvizoBridge.Plugin.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using Maps.StandIns;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Xunit;

namespace Maps.AvizoBridge.Plugin.Tests
{
    /// <summary>
    /// The settings tab's rules, and the settings kept through the configuration provider.
    /// </summary>
    public class SettingsTests
    {
        private static object[] Values(AvizoBridgeSettings settings)
        {
            // Fixed order matching the tab properties compared at the next assertions, so
            // Assert.Equal compares value by value.
            return new object[] { settings.MapsHostSharedPath, settings.AvizoHostSharedPath, settings.AvizoHost, settings.MapsHost, settings.Encoding, settings.Format };
        }

        private static AvizoBridgeSettings Stored()
        {
            // Every field is set to a non-empty value, with Gray8 and Tiff as a combination the
            // tab accepts.
            return new AvizoBridgeSettings { MapsHostSharedPath = "/maps", AvizoHostSharedPath = "/avizo", AvizoHost = "avizo-host", MapsHost = "maps-host", Encoding = AvizoImageEncoding.Gray8, Format = AvizoImageFormat.Tiff };
        }

        [Fact]
        public void ImportShowsTheStoredValues()
        {
            AvizoSettingsViewModel tab = TestHost.SettingsTab(Stored());
            Assert.Equal(Values(Stored()), new object[] { tab.MapsSharedFolder, tab.AvizoSharedFolder, tab.AvizoIpAddress, tab.MapsIpAddress, tab.AvizoEncoding, tab.AvizoFormat });
            // Importing fills the tab without counting as an edit.
            Assert.False(tab.IsDirty);
        }

        [Fact]
        public void EmptyOrCompleteHostsAndFoldersAreValid()
        {
            AvizoSettingsViewModel tab = TestHost.SettingsTab(new AvizoBridgeSettings());
            var changes = new List<string>();
            tab.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            Assert.True(tab.IsValid);

            // One folder set while the other three values are empty makes the tab invalid; it
            // stays invalid with three of the four set and turns valid only once all four are
            // filled.
            tab.MapsSharedFolder = "/maps";
            Assert.True(tab.IsDirty);
            Assert.Contains(nameof(tab.MapsSharedFolder), changes);
            Assert.False(tab.IsValid);
            tab.AvizoSharedFolder = "/avizo";
            tab.AvizoIpAddress = "avizo-host";
            Assert.False(tab.IsValid);
            tab.MapsIpAddress = "maps-host";
            Assert.True(tab.IsValid);
        }

        [Fact]
        public void Gray16WithBmpIsRefusedFromEitherSide()
        {
            AvizoSettingsViewModel tab = TestHost.SettingsTab(new AvizoBridgeSettings());
            // The setter throws, yet the tab turns invalid and later becomes valid just by
            // switching the format, so the rejected encoding is still held.
            Assert.Throws<ValidationException>(() => tab.AvizoEncoding = AvizoImageEncoding.Gray16);
            Assert.False(tab.IsValid);
            tab.AvizoFormat = AvizoImageFormat.Tiff;
            Assert.True(tab.IsValid);
            // The same pair is refused from the format side; going back to Gray8 restores
            // validity.
            Assert.Throws<ValidationException>(() => tab.AvizoFormat = AvizoImageFormat.Bmp);
            Assert.False(tab.IsValid);
            tab.AvizoEncoding = AvizoImageEncoding.Gray8;
            Assert.True(tab.IsValid);
        }

        [Fact]
        public void AppliedValuesAreStoredAndReadBackAtTheNextStart()
        {
            string folder = TestHost.NewFolder();
            // The provider keeps its values under the given folder, registered under the plug-in's
            // guid.
            var provider = new ConfigurationProvider(folder);
            provider.Register(PluginGuidHolder.Guid, "AvizoBridge");
            var settings = new AvizoBridgeSettings();
            var plugin = new AvizoBridgePlugin();
            foreach (var field in new Dictionary<string, object> { ["configurationProvider"] = provider, ["avizoBridgeSettings"] = settings })
            {
                // The plug-in is built without a host, so its private fields are set by
                // reflection; renaming either field makes GetField return null and the test fail.
                typeof(AvizoBridgePlugin).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugin, field.Value);
            }
            // Binds the plug-in's private handler to the settings, so changes made through Apply
            // reach the provider.
            settings.PropertyChanged += (PropertyChangedEventHandler)Delegate.CreateDelegate(typeof(PropertyChangedEventHandler), plugin, "AvizoBridgeSettings_PropertyChanged");

            AvizoSettingsViewModel tab = TestHost.SettingsTab(settings);
            AvizoBridgeSettings wanted = Stored();
            tab.MapsSharedFolder = wanted.MapsHostSharedPath;
            tab.AvizoSharedFolder = wanted.AvizoHostSharedPath;
            tab.AvizoIpAddress = wanted.AvizoHost;
            tab.MapsIpAddress = wanted.MapsHost;
            tab.AvizoEncoding = wanted.Encoding;
            tab.AvizoFormat = wanted.Format;
            Assert.Equal(ApplySettingsResult.Success, tab.Apply());
            Assert.False(tab.IsDirty);

            // A second provider on the same folder stands for the next start and can only see what
            // was written to disk.
            var nextStart = new ConfigurationProvider(folder);
            nextStart.Register(PluginGuidHolder.Guid, "AvizoBridge");
            AvizoBridgeSettings read = nextStart.GetSettings<AvizoBridgeSettings>(PluginGuidHolder.Guid);
            Assert.Equal(Values(wanted), Values(read));
            // AvizoPort is never set through the tab but reads back as 7175.
            Assert.Equal(7175, read.AvizoPort);
        }

        [Theory]
        [InlineData("/picked", "/picked")]
        [InlineData("cancel", "/maps")]
        public void BrowseTakesTheFolderOnlyWhenConfirmed(string answer, string expected)
        {
            AvizoSettingsViewModel tab = TestHost.SettingsTab(Stored());
            // The answer is fed as console input to the dialog the browse command opens; "/picked"
            // is taken, while "cancel" leaves the imported "/maps".
            TestHost.Console(() => tab.BrowseSharedFolderCommand.Execute(null), answer);
            Assert.Equal(expected, tab.MapsSharedFolder);
        }
    }
}
