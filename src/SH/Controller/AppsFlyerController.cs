/*
 * Starts AppsFlyer attribution tracking when the component starts, and keeps the conversion data
 * it reports in PlayerPrefs. Start reads the current player's id, but only when that player is
 * outside the tutorial continent. It then sets the app id, the optional customer user id and the
 * device fields, initializes the SDK and requests conversion data, naming this component's
 * callback methods. Only didReceiveConversionData stores anything; the other callbacks just log
 * warnings.
 */
using System;
using UnityEngine;

namespace SH.Controller
{
	public class AppsFlyerController : MonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs key under which the latest conversion data persists between sessions.
		/// </summary>
		private const string ATTRIBUTION_DATA_KEY = "com.mineria.sh.appsflyer.attribution";

		/// <summary>
		/// Static so any code can read attribution without an instance; it returns null when
		/// nothing has been saved, because null is the default passed to GetString.
		/// </summary>
		public static string AttributionData
		{
			get { return PlayerPrefs.GetString(ATTRIBUTION_DATA_KEY, null); }
			set { PlayerPrefs.SetString(ATTRIBUTION_DATA_KEY, value); }
		}

		void Start()
		{
			// userId stays null when no player is loaded, when the player is in the tutorial, or
			// when the lookup throws; a thrown exception is only logged and setup continues.
			string userId = null;
			try
			{
				if (Player.Current != null && 
				    Player.Current.Continent != null && 
				    !Player.Current.Continent.IsTutorial)
				{
					userId = Player.Current.Id;
				}
			}
			catch (Exception ex)
			{
				DebugLog.LogException(ex);
			}
			
			AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");

			// Without a qualifying player, no customer user id is sent.
			if (userId != null)
			{
				AppsFlyer.setCustomerUserID(userId);
			}

			AppsFlyer.setImeiData(DeviceInfo.ReadInstallerName());
			AppsFlyer.setAndroidIdData(DeviceInfo.ReadDeviceId());

			AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
			AppsFlyer.loadConversionData(
				"didReceiveConversionData",  // 收到数据时调用的回调方法名
				"didReceiveConversionDataWithError", // 收到错误时调用的回调方法名
				"GameObjectName"); // 调用以上方法的GameObject的名字
		}

		public void didReceiveConversionData(string conversionData)
		{
			DebugLog.LogWarning("Got Conversion Data, {0}", new object[] { conversionData });
			// Null or empty data is logged but never overwrites a value saved earlier.
			if (!String.IsNullOrEmpty(conversionData))
			{
				AttributionData = conversionData;
			}
		}

		public void didReceiveConversionDataWithError(string error)
		{
			DebugLog.LogWarning("Conversion Data error: {0}", new object[] { error });
		}

		public void didFinishValidateReceipt(string validateResult)
		{
			DebugLog.LogWarning("Got Validation Result, " + validateResult, new object[0]);
		}

		public void didFinishValidateReceiptWithError(string error)
		{
			DebugLog.LogWarning("Validation failed: " + error, new object[0]);
		}

		public void onAppOpenAttribution(string validateResult)
		{
			DebugLog.LogWarning("onAppOpenAttribution, " + validateResult, new object[0]);
		}

		public void onAppOpenAttributionFailure(string error)
		{
			DebugLog.LogWarning("onAppOpenAttributionFailure: " + error, new object[0]);
		}
		
		public void onInAppBillingSuccess()
		{
			DebugLog.LogWarning("onInAppBillingSuccess", new object[0]);
		}
		
		public void onInAppBillingFailure(string error)
		{
			DebugLog.LogWarning("onInAppBillingFailure: " + error, new object[0]);
		}	
	}
}
