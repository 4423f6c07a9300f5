using Maps.AvizoBridge.Plugin;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.AvizoBridge.Plugin.ViewModels;
using Maps.Common.Services;
using Maps.StandIns;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Maps.AvizoBridge.Plugin.Tests
{
    /// <summary>
    /// The host's part for the tests: stand-in services served through MapsServices, the
    /// factories registered by the plug-in itself, dialogs answered and printed on the console.
    /// </summary>
    internal static class TestHost
    {
        public static readonly LayersManagerService LayersManager = new LayersManagerService();
        public static readonly SelectionService Selection = new SelectionService();

        static TestHost()
        {
            var services = new ServiceLocator();
            foreach (object service in new object[] { new ConsoleLoggingService(), new ConsoleDialogService(), new DialogFactoryService(), new DispatcherService(), LayersManager, Selection })
            {
                services.Add(service);
            }
            MapsServices.Services = services;
            typeof(AvizoBridgePlugin).GetMethod("RegisterFactories", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AvizoBridgePlugin(), null);
        }

        /// <summary>
        /// The plug-in's settings tab, showing the settings as the host opens it.
        /// </summary>
        public static AvizoSettingsViewModel SettingsTab(AvizoBridgeSettings settings)
        {
            var tab = new AvizoSettingsViewModel(new ConsoleDialogService(), settings);
            tab.ImportSettings();
            return tab;
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "avizo-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// What the action printed, with the answers given to its dialogs.
        /// </summary>
        public static string Console(Action action, string answers = "")
        {
            var output = new StringWriter();
            System.Console.SetOut(output);
            System.Console.SetIn(new StringReader(answers));
            action();
            return output.ToString();
        }
    }

    /// <summary>
    /// The stand-in of the remote analysis host, one process for the whole run.
    /// </summary>
    internal static class StandIn
    {
        private static Process process;

        public static void Start()
        {
            if (process != null)
            {
                return;
            }
            process = Process.Start(new ProcessStartInfo("tclsh", "avizo-standin.tcl")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            process.StandardInput.AutoFlush = true;
            process.OutputDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            for (int attempt = 0; attempt < 100; attempt++)
            {
                try
                {
                    new TcpClient("127.0.0.1", AvizoConstants.DefaultAvizoPort).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public static void Stop()
        {
            process?.Kill();
            process?.WaitForExit();
            process = null;
        }

        /// <summary>
        /// A line typed at the stand-in's console.
        /// </summary>
        public static void Type(string line)
        {
            process.StandardInput.WriteLine(line);
        }
    }
}
