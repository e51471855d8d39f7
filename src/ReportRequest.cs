/*
 * Server request 700 with error display turned off. The deferred handler, OnResponse, applies the
 * returned armies to the current player's report and to ContinentManager. It then updates the main
 * army together with its message.
 */
using SH.GUI.Dialog;

public sealed class ReportRequest : ServerRequest<SettingsRequest, ArmyResponse>
{
	private static ServerRequest<SettingsRequest, ArmyResponse>.ResponseCallback s_responseHandler;
	
	public ReportRequest() : base(700, Local.ApiJusurSchmit)
	{
		base.SetShowErrors(false);
		// One delegate is created on the first construction and shared by all later instances.
		if (ReportRequest.s_responseHandler == null)
		{
			ReportRequest.s_responseHandler = new ServerRequest<SettingsRequest, ArmyResponse>.ResponseCallback(ReportRequest.OnResponse);
		}
		base.SetDeferredHandler(ReportRequest.s_responseHandler);
	}
	
	private static void OnResponse(ArmyResponse a, ManagedSocket b)
	{
		if (a != null && a.Error == null)
		{
			if (a.Armies != null && a.Armies.Length > 0)
			{
				for (int i = 0; i < a.Armies.Length; i++)
				{
					Player.Current.Report.AddOrUpdateArmy(a.Armies[i]);
					ContinentManager.Instance.UpdateArmy(a.Armies[i]);
				}
				// The lists are refreshed once after the loop, and only when at least one army was
				// returned.
				Player.Current.Report.RefreshArmyLists();
			}
			if (a.MainArmy != null)
			{
				ContinentManager.Instance.UpdateArmyWithMessage(a.MainArmy, a.Message);
			}
		}
	}
}
