/*
 * Avizo client contract that extends the exchange protocol with one call. That call sends an image
 * path and box extents, reports progress and honours cancellation, writes voxel sizes back by
 * reference and runs a result callback.
 */
using Fei.Types;
using Maps.Avizo.Common.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using System;
using System.Threading;

namespace Maps.AvizoBridge.Plugin.Interoperability
{
	public interface IAvizoClient : IExchangeProtocol
	{
		void SendImageAndWaitForResult(string inputImageAvizoPath, string exchangeAvizoFolder,
			double width, double height, IProgressDialogViewModel<IProgressContentViewModel> analysisWorkDialog,
			CancellationToken cancelToken, ref double voxelSizeX, ref double voxelSizeY, Action processResult);
	}
}
