/// <summary>
/// IItemHandler whose descriptive members return fixed values: feature ID -1, no target, template
/// or types, toggle false, and its own type name. Handle with a socket queues a support dialog with
/// a final-warning message on the update loop, using one cached delegate. OnQuit shows the same
/// dialog at once, and Handle with a template does nothing.
/// </summary>
public sealed class ResponseHandler : IItemHandler
{
	private static System.Action sShowSplashAction;
	public ResponseHandler()
	{}
	public int GetFeatureID()
	{
		return -1;
	}
	public string GetName()
	{
		return GetType().Name;
	}
	public object GetTarget()
	{
		return null;
	}
	public object GetTemplate()
	{
		return null;
	}
	public void Handle(object template)
	{}
	public System.Type GetScriptType()
	{
		return null;
	}
	public System.Type GetTemplateType()
	{
		return null;
	}
	public bool GetToggle()
	{
		return false;
	}
	bool IItemHandler.Handle() { return GetToggle(); }
	int IItemHandler.ActionCode { get { return GetFeatureID(); } }
	object IItemHandler.RequestData { get { return GetTarget(); } }
	System.Type IItemHandler.ResponseType { get { return GetTemplateType(); } }
	public void Handle(ManagedSocket socket)
	{
		if(sShowSplashAction == null)
			sShowSplashAction	= InvokeShowSplashMessage;

		Mineria.Utils.UpdateManager.BeginInvoke(sShowSplashAction);
	}

	public static void ShowSplashMessage()
	{
        SupportTicketHelper.ShowSupportDialog(Localization.Get("ItemBatch_FinalWarning"), Localization.Get("ERROR"), SH.Scene.SplashScene.ShouldShowSplash(), true);
	}

	/// <summary>
	/// Runs when the city command batch fails (DialogManager's lifecycle handler, on the main thread).
	/// </summary>
	public static void OnQuit()
	{
		ShowSplashMessage();
	}

	private static void InvokeShowSplashMessage()
	{
		ShowSplashMessage();
	}
}
