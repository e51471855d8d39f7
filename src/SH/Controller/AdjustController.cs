using Mineria.Utils;
using UnityEngine;

using Adjust = com.adjust.sdk.Adjust;
using AdjustAttribution = com.adjust.sdk.AdjustAttribution;
using AdjustConfig = com.adjust.sdk.AdjustConfig;
using AdjustEnvironment = com.adjust.sdk.AdjustEnvironment;
using AdjustLogLevel = com.adjust.sdk.AdjustLogLevel;

namespace SH.Controller
{
	/// <summary>
	/// [Monobehaviour] Adjust controller, service abstraction object.
	/// </summary>
    public class AdjustController : MonoBehaviour
    {
        public const string EVENT_TUTORIAL_COMPLETE = "<ADJUST_EVENT_TOKEN_TUTORIAL_COMPLETE>";
        public const string EVENT_PURCHASE = "<ADJUST_EVENT_TOKEN_PURCHASE>";
        public const string EVENT_1ST_GUILD = "<ADJUST_EVENT_TOKEN_1ST_GUILD>";
        public const string EVENT_1ST_PVP = "<ADJUST_EVENT_TOKEN_1ST_PVP>";

        private const string ATTRIBUTION_DATA_KEY = "com.mineria.sh.adjust.attribution";

        public static string AttributionData
        {
            get { return PlayerPrefs.GetString(ATTRIBUTION_DATA_KEY, null); }
            set { PlayerPrefs.SetString(ATTRIBUTION_DATA_KEY, value); }
        }

        void Start()
        {
#if DEV || UAT // dev and uat only
            AdjustEnvironment environment = AdjustEnvironment.Sandbox;
#else // production
            AdjustEnvironment environment = AdjustEnvironment.Production;
#endif
            AdjustLogLevel logLevel = AdjustLogLevel.Warn;
            string appToken = SystemConstants.APP_ADJUST;
            if (appToken != null)
            {
                AdjustConfig adjustConfig = new AdjustConfig(appToken, environment);
                adjustConfig.setLogLevel(logLevel);
                adjustConfig.setAttributionChangedDelegate(this.attributionChangedDelegate, "");
                Adjust.start(adjustConfig);
                UpdateManager.BeginInvoke(delegate { attributionChangedDelegate(Adjust.getAttribution()); }, 5f);
            }
        }

        public void attributionChangedDelegate(AdjustAttribution attribution)
        {
            if (attribution != null && !string.IsNullOrEmpty(attribution.adid))
            {
                UpdateManager.BeginInvoke(
                    delegate
                    {
                    });
            }
        }
    }
}
