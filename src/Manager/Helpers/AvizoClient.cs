/*
 * Talks to the Avizo/Amira application over TCP, opening a new connection from the base protocol's
 * factory and settings for each operation. SendImageAndWaitForResult is the analysis round trip:
 * it defines the exchange folder and the return port, sends the image command, waits for a voxel
 * size reply, closes the progress dialog, then waits for a non-blank reply and runs the result
 * callback on a pool thread. IsAvizoPoolEmpty requests the visible items and reports whether the
 * answer is blank, and IsConnectionReady adds that state to its message.
 */
using Maps.Avizo.Common.Helpers;
using Maps.Avizo.Common.Interfaces;
using Maps.AvizoBridge.Plugin.Interoperability;
using Maps.AvizoBridge.Plugin.Properties;
using Maps.AvizoBridge.Plugin.Settings;
using Maps.Common.TcpConnection.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace Maps.AvizoBridge.Plugin.Manager.Helpers
{
    public class AvizoClient : BaseExchangeProtocol<IAvizoBridgeSettings>, IAvizoClient
    {
        #region Constructors

        public AvizoClient(IAvizoBridgeSettings settings) : base("Avizo/Amira", settings)
        {
        }
        #endregion
        #region BackwardCompatibility
        /// <summary>
        /// Backward compatible version
        /// Works for 3.6
        /// </summary>
        /// <param name="msgConnection">The connection status message, extended with the pool state.</param>
        /// <param name="withPortforwarding">Whether port forwarding is used.</param>
        /// <returns>The connection state reported by the base protocol.</returns>
        public override bool IsConnectionReady(out string msgConnection, bool withPortforwarding = false)
        {
            bool result = base.IsConnectionReady(out msgConnection, withPortforwarding);
            try
            {
                // Only the message changes; the returned readiness is the base result either way.
                msgConnection = msgConnection + (this.IsAvizoPoolEmpty() ? "\n" +avizoAppName  + " pool is empty." : "\n" + avizoAppName + " pool is not empty.");
            }
            catch (Exception e)
            {
                // A failed pool query, such as a CommunicationException from IsAvizoPoolEmpty,
                // becomes text in the message instead of propagating.
                msgConnection = msgConnection + e.Message;
            }

            return result; 
        }

        public bool IsAvizoPoolEmpty()
        {
            using (ITcpConnection tcpConnection = tcpConnectionFactory.CreateTcpConnection(settings.AvizoHost, settings.AvizoPort))
            {

                // The listener is opened before sending because the command carries this Maps host
                // and the port that the reply must reach.
                int mapsPort = tcpConnection.StartListening(); // set is responsible of opening the server since Avizo opens a port so that tcp connection is aware.
                tcpConnection.SendData(AvizoConstants.TCLCommands.GetVisibleItems, settings.MapsHost,
                    mapsPort);

                string message;
                if (tcpConnection.TryReceiveMessage(out message))
                {
                    // A successful receive with a null message counts as a connectivity failure,
                    // which is separate from a blank reply.
                    if (message == null)
                    {
                        throw new CommunicationException("Connectivity issue: received empty messsage from " + avizoAppName + ".");
                    }
                    // A blank or whitespace reply means the pool is empty; any other text means
                    // items are present.
                    return string.IsNullOrWhiteSpace(message);
                }
                else
                {
                    throw new CommunicationException("Connectivity issue: could not receive message from " + avizoAppName + ".");
                }
            }
        }
        #endregion
        public void SendImageAndWaitForResult(string inputImageAvizoPath, string exchangeAvizoFolder, double width, double height,
            IProgressDialogViewModel<IProgressContentViewModel> analysisWorkDialog, CancellationToken cancelToken, ref double voxelSizeX, ref double voxelSizeY, Action processResult)
        {
            using (ITcpConnection network = tcpConnectionFactory.CreateTcpConnection(settings.AvizoHost, settings.AvizoPort))
            {
                int mapsPort = network.StartListening(); // set is responsible of opening the server since Avizo opens a port so that tcp connection is aware.

                this.SendImage(network, inputImageAvizoPath, exchangeAvizoFolder, mapsPort, width, height);

                WaitForVoxelSize(avizoAppName, cancelToken, ref voxelSizeX, ref voxelSizeY, network);

                // The dialog closes once the voxel size step ends, even if cancellation ended it,
                // and before the wait for areas of interest begins.
                analysisWorkDialog.Close();

                bool aoisRetrievedFromAvizo = false;
                // Polls until a non-blank message arrives or the token is cancelled; blank replies
                // are skipped.
                while (!cancelToken.IsCancellationRequested && !aoisRetrievedFromAvizo)
                {
                    string message;
                    if (network.TryReceiveMessage(out message))
                    {
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            // The callback is not awaited, so this method returns and disposes the
                            // connection while the callback may still be running; a null callback
                            // does nothing.
                            Task.Run(() => processResult?.Invoke());
                            aoisRetrievedFromAvizo = true;
                            Log.Warning("Message received from " + avizoAppName + " : Waiting to receive AOIs.");
                        }
                    }
                }

                // Reached only when cancellation stopped the loop.
                if (!aoisRetrievedFromAvizo)
                {
                    Log.Warning("Message not received from " + avizoAppName + " : analysis canceled");
                }
            }
        }

        public void RemoveAll()
        {
            using (ITcpConnection network = tcpConnectionFactory.CreateTcpConnection(settings.AvizoHost, settings.AvizoPort))
            {
                // No listener is opened because no reply is read.
                network.SendData(AvizoConstants.TCLCommands.RemoveAllCommand);
            }
        }

        private static void WaitForVoxelSize(string avizoAppName, CancellationToken cancelToken, ref double voxelSizeX, ref double voxelSizeY, ITcpConnection server)
        {
            bool voxelSizeImageReceivedFromAvizo = false;
            // The wait ends after the first received message of any content, so a blank or
            // malformed reply also ends it and leaves the ref values unchanged.
            while (! voxelSizeImageReceivedFromAvizo && !cancelToken.IsCancellationRequested)
            {
                string voxelSizeImageMessage;
                voxelSizeImageReceivedFromAvizo = server.TryReceiveMessage(out voxelSizeImageMessage);
                if (voxelSizeImageReceivedFromAvizo)
                {
                    if (string.IsNullOrWhiteSpace(voxelSizeImageMessage))
                    {
                        Log.Warning("Could not receive voxel size of image from " + avizoAppName + ".");
                    }
                    else
                    {
                        var voxelSize = voxelSizeImageMessage.Trim().Split('x').ToList();
                        if (voxelSize.Count == 3)
                        {
                            voxelSizeX = Convert.ToDouble(voxelSize[0], CultureInfo.InvariantCulture);
                            voxelSizeY = Convert.ToDouble(voxelSize[1], CultureInfo.InvariantCulture);
                            Log.Info($"Voxel size of image received from {avizoAppName}: [{voxelSizeX};{voxelSizeY}].");
                        }
                        else
                        {
                            Log.Warning("Voxel size of image received from " + avizoAppName + " is incorrect.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends three commands in order on the given connection: the exchange directory, the Maps
        /// host with the listening port, then the image command built from the format flag, the
        /// width and height in invariant culture (1024.5, never 1024,5), the encoding mode and the
        /// reformatted image path.
        /// </summary>
        private void SendImage(ITcpConnection network, string inputImageAvizoPath, string exchangeAvizoFolder, int mapsPort, double width, double height)
        {
            network.SendData(AvizoConstants.TCLCommands.DefineExchangeDirectory, AvizoAppHelper.UpdatePathFormat(exchangeAvizoFolder));
            network.SendData(AvizoConstants.TCLCommands.DefineMapsIpPortNumber, settings.MapsHost, mapsPort);

            // send image to create a am file
            network.SendData(string.Format(AvizoConstants.TCLCommands.SendImageCommand,
                settings.Format.ToTclParameter(),
                width.ToString(CultureInfo.InvariantCulture),
                height.ToString(CultureInfo.InvariantCulture),
                settings.Encoding.GetTclModeValue(),
                AvizoAppHelper.UpdatePathFormat(inputImageAvizoPath)));
        }
    }
}
