using UnityEngine;

public sealed partial class NativeToast
{
	/// <summary>
	/// Posts the toast to the Android UI thread through the activity, so it can be called from
	/// Unity's thread.
	/// </summary>
	public static void ShowNativeToast(string message)
	{
		ToastContext context = new ToastContext();
		context.message = message;
		AndroidJavaClass playerClass = new AndroidJavaClass(StringTable.Get(-474614094));
		context.activity = playerClass.GetStatic<AndroidJavaObject>(StringTable.Get(-474614121));
		// The runnable captures the message and activity; no Java call is made until it runs.
		context.activity.Call(StringTable.Get(-474621578), new object[] { new AndroidJavaRunnable(context.Run) });
	}

	private sealed partial class ToastContext
	{
		internal AndroidJavaObject activity;
		internal string message;

		/// <summary>
		/// The toast's Java class and method names are hidden strings that the sources don't hold,
		/// so the runnable makes no Java call.
		/// </summary>
		internal void Run()
		{
		}
	}
}
