using System;
using UnityEngine;

public sealed partial class ImageRequests
{
	public ImageRequests()
	{
	}

	/// <summary>
	/// Starts a server request with a blocking dialog. The result is passed to
	/// ImageRequestState.OnResponse through the deferred-handler slot.
	/// </summary>
	public static void LoadImage(string playerIGN, int targetDeviceId, string message)
	{
		ImageRequests.ImageRequestState state = new ImageRequests.ImageRequestState
		{
			dialogs = BlockingDialog.CreateBlockingDialog()
		};
		new ChatRequest().WithRequest(new CodeRedeemRequest
		{
			ImageId = targetDeviceId,
			Index = 8
		}).SetDeferredHandler(new ServerRequest<CodeRedeemRequest, LoginResponse>.ResponseCallback(state.OnResponse));
	}

	private sealed partial class ImageRequestState
	{
		internal BlockingDialog dialogs;

		public ImageRequestState()
		{
		}

		internal void OnResponse(LoginResponse response, ManagedSocket socket)
		{
			dialogs.CloseDialog();
		}
	}
}
