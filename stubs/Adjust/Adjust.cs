// Stand-in for the attribution SDK's Adjust: records nothing and gives no attribution.
namespace com.adjust.sdk
{
	public class Adjust : UnityEngine.MonoBehaviour
	{
		public static void start(AdjustConfig adjustConfig)
		{
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}

		public static AdjustAttribution getAttribution()
		{
			return null;
		}
	}
}
