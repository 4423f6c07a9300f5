/*
 * Drives the settings tab's connection check and the client's image exchange against the StandIn
 * process listening on 127.0.0.1. Each test starts that process if it is not running, builds
 * settings around fresh temporary folders and reads the check's printed report through
 * TestHost.Console. SendImage writes a small image file into the shared folder and runs the
 * client's blocking send on a worker thread, so the test thread stays free to type commands at
 * StandIn, inspect the pool or cancel.
 */
using Maps.Avizo.Common.Locator;
using Maps.AvizoBridge.Plugin.Factories.Interfaces;
using Maps.AvizoBridge.Plugin.Manager.Helpers;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.StandIns;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Maps.AvizoBridge.Plugin.Tests
{
    /// <summary>
    /// The connection test of the settings tab and the client's exchange, against the stand-in of
    /// the remote host on 127.0.0.1.
    /// </summary>
    public class ConnectionTests
    {
        private static AvizoBridgeSettings Settings(string mapsFolder, string avizoFolder, AvizoImageFormat format = AvizoImageFormat.Bmp)
        {
            return new AvizoBridgeSettings { AvizoHost = "127.0.0.1", MapsHost = "127.0.0.1", MapsHostSharedPath = mapsFolder, AvizoHostSharedPath = avizoFolder, Format = format };
        }

        private static string VerifyConnection(AvizoBridgeSettings settings)
        {
            // TestHost.Console sends console output to a StringWriter and input to an empty
            // reader, so the returned text is what the check printed, including the "[Success]" or
            // "[Error]" markers the tests look for.
            return TestHost.Console(TestHost.SettingsTab(settings).VerifyConnection);
        }

        /// <summary>
        /// Sends an image of 10 x 6 pixels in a box of 900 x 250 nm; the task gives the voxel size.
        /// </summary>
        private static Task<double[]> SendImage(AvizoBridgeSettings settings, byte[] image, ProgressDialog dialog, CancellationToken cancelToken, Action processResult)
        {
            // The file is written under MapsHostSharedPath but handed to the client under
            // AvizoHostSharedPath, so both name the same file only when the two paths are the same
            // folder, as the callers arrange.
            string name = "layer." + settings.Format.ToFileExtension();
            File.WriteAllBytes(Path.Combine(settings.MapsHostSharedPath, name), image);
            // Callers poll IsOpen until it turns false before checking the pool or cancelling.
            dialog.CancelOnClose = false;
            dialog.ShowDialog();
            var client = FactoryLocator.Current.GetService<IAvizoClientFactory>().CreateAvizoClient(settings);
            // The send blocks until a result or cancellation, so it runs on the thread pool while
            // the test keeps driving StandIn.
            return Task.Run(() =>
            {
                // x and y start at 1 and are updated through ref; the tests expect 100 and 50
                // after the exchange ends.
                double x = 1, y = 1;
                client.SendImageAndWaitForResult(Path.Combine(settings.AvizoHostSharedPath, name), settings.AvizoHostSharedPath, 900, 250, dialog, cancelToken, ref x, ref y, processResult);
                return new[] { x, y };
            });
        }

        /// <summary>
        /// Builds only the few header bytes shown, with no pixel data; BinaryWriter writes the
        /// integers little-endian.
        /// </summary>
        private static byte[] Image(AvizoImageFormat format, int width, int height)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            if (format == AvizoImageFormat.Bmp)
            {
                // Bmp: the two signature characters, sixteen zero bytes, then width and height as
                // 32-bit integers.
                writer.Write(new byte[] { (byte)'B', (byte)'M' });
                writer.Write(new byte[16]);
                writer.Write(width);
                writer.Write(height);
            }
            else
            {
                // Tiff: a fixed ten-byte prefix, then two entries, each written as two 16-bit
                // numbers, a 32-bit 1 and the width or height.
                writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 2, 0 });
                foreach (int[] entry in new[] { new[] { 256, 3, width }, new[] { 257, 4, height } })
                {
                    writer.Write((short)entry[0]);
                    writer.Write((short)entry[1]);
                    writer.Write(1);
                    writer.Write(entry[2]);
                }
            }
            return stream.ToArray();
        }

        [Fact]
        public async Task VerifyConnectionReportsThePoolAroundAnImageAndItsResults()
        {
            // Start does nothing when the process already runs; otherwise it launches it and polls
            // the port up to 100 times, 50 ms apart.
            StandIn.Start();
            string folder = TestHost.NewFolder();
            AvizoBridgeSettings settings = Settings(folder, folder);
            var client = (AvizoClient)FactoryLocator.Current.GetService<IAvizoClientFactory>().CreateAvizoClient(settings);
            // The pool may still hold images from earlier tests, so it is emptied before the first
            // check expects "pool is empty".
            client.RemoveAll();
            string output = VerifyConnection(settings);
            Assert.Contains("[Success]", output);
            Assert.Contains("pool is empty", output);

            var dialog = new ProgressDialog("sending");
            var processed = new ManualResetEventSlim();
            Task<double[]> send = SendImage(settings, Image(AvizoImageFormat.Bmp, 10, 6), dialog, CancellationToken.None, processed.Set);
            // Waits up to ten seconds for the dialog to close; after that the image is expected to
            // be in the pool.
            Assert.True(SpinWait.SpinUntil(() => !dialog.IsOpen, 10000));
            Assert.Contains("pool is not empty", VerifyConnection(settings));
            // The line typed at StandIn's console lets the exchange finish; only then does
            // processResult set the event and the task return.
            StandIn.Type("app send done $_MAPS_ip_address $_MAPS_port_number");
            Assert.True(processed.Wait(10000));
            Assert.Equal(new[] { 100.0, 50.0 }, await send);

            // Empties the pool again, so later tests start from the same state.
            client.RemoveAll();
            Assert.Contains("pool is empty", VerifyConnection(settings));
        }

        [Fact]
        public async Task CancellingEndsTheWaitForResults()
        {
            StandIn.Start();
            string folder = TestHost.NewFolder();
            var dialog = new ProgressDialog("sending");
            var cancel = new CancellationTokenSource();
            bool processed = false;
            // Same exchange in Tiff, with a token the test can cancel and a flag recording whether
            // processResult ran.
            Task<double[]> send = SendImage(Settings(folder, folder, AvizoImageFormat.Tiff), Image(AvizoImageFormat.Tiff, 10, 6), dialog, cancel.Token, () => processed = true);
            Assert.True(SpinWait.SpinUntil(() => !dialog.IsOpen, 10000));
            // Cancelling without typing the completion line ends the wait; the task still yields
            // 100 and 50, but processResult never runs.
            cancel.Cancel();
            Assert.Equal(new[] { 100.0, 50.0 }, await send);
            Assert.False(processed);
        }

        [Fact]
        public void VerifyConnectionSaysWhenTheSharedFoldersDiffer()
        {
            StandIn.Start();
            // Two distinct new folders make the paths differ, which the check reports as an error.
            string output = VerifyConnection(Settings(TestHost.NewFolder(), TestHost.NewFolder()));
            Assert.Contains("[Error]", output);
            Assert.Contains("not identical", output);
        }

        [Fact]
        public void VerifyConnectionFailsWhenTheStandInIsStopped()
        {
            // Stop kills the shared process and clears it, so the next test's Start launches a
            // fresh one; tests in this assembly run one at a time.
            StandIn.Stop();
            string folder = TestHost.NewFolder();
            string output = VerifyConnection(Settings(folder, folder));
            Assert.Contains("[Error]", output);
            Assert.Contains("failed", output);
        }
    }
}
