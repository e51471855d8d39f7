using UnityEngine;
using Mineria.Network;

namespace SH.Controller
{
	public class HelpshiftListener : MonoBehaviour {
		/// <summary>
		/// Shared by every report; only a successful response that carries a player updates the
		/// last-login time.
		/// </summary>
		static ServerRequest<BaseRequest, BuildingUpgradeCompletedTask>.ResponseCallback _callback = delegate(BuildingUpgradeCompletedTask res, ManagedSocket ss)
		{
			if (BaseResponse.SUCCESS(res) && res.Player != null) {
				// Player.Current is not null-checked here, unlike in _UpdateHelpCount.
				Player.Current.lastLoginAt = res.Player.lastLoginAt;
			}
		};
		
		/*
        A listener that listens to the change in conversation session.
         */
		public void helpshiftSessionBegan(string param)
		{
			Debug.Log("#helpshiftSessionBegan");
		}
		
		/*
        A listener that listens to the session ended event.
         */
		public void helpshiftSessionEnded(string param)
		{
			Debug.Log("#helpshiftSessionEnded");
			// Re-reads the unread count when chat closes, so the badge reflects messages seen in
			// the session.
			Player.Current.Counts.HelpCount = HelpshiftService.GetUnreadCount();
		}
		
		/*
        A listener that listens to when a new conversation is begin begun.
         */
		public void newConversationStarted(string param)
		{
			Debug.Log("#newConversationStarted");
			// Opening a conversation and replying both send the same report to the server.
			this._ReportHelpOpen();
		}
		
		/*
        A listener that listens to when the reply was sent from the end user.
         */
		public void userRepliedToConversation(string param)
		{
			Debug.Log("#userRepliedToConversation");
			this._ReportHelpOpen();
		}
		
		/*
        A listener that notifies the game when the user completes
        the rating survey.
         */
		public void userCompletedCustomerSatisfactionSurvey(string param)
		{
			Debug.Log("#userCompletedCSAT");
		}
		
		/*
        A listener that notifies the application when the user
        clicked the `Rate app` button on the conversation screen.
         */
		public void alertToRateAppAction(string param)
		{
			Debug.Log("#alertToRateApp");
		}
		
		/*
        A listener that tells the application to update
        the user identifies and meta dataâ€¦
         */
		public void updateMetaData(string param)
		{
			Debug.Log("#Helpshift updateMetaData");
		  
		}
		
		/*
        A listener that passes the notification count to the application
         */
		public void didReceiveNotificationCount(string param)
		{
			Debug.Log("#didReceiveNotificationCount = ");
			this._UpdateHelpCount(param);
		}
		
		public void didReceiveInAppNotificationCount(string param)
		{
			Debug.Log("#didReceiveInAppNotificationCount = ");
			this._UpdateHelpCount(param);
		}
		
		void _ReportHelpOpen()
		{
			// The request handler is not kept; only the static callback sees the result.
			new ReplayRequestHandler()
			.WithRequest(new BaseRequest())
			.SetImmediateHandler(_callback);
		}
		
		void _UpdateHelpCount(string param)
		{
			// Counts that are empty or not integers leave the old count unchanged.
			if (!string.IsNullOrEmpty(param) && Player.Current != null) {
				int count = 0;
				if (int.TryParse(param, out count)) {
					Player.Current.Counts.HelpCount = count;
				}
			}
		}
	}
}
