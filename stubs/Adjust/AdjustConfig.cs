// Stand-in for the attribution SDK's AdjustConfig: the settings are taken and not used.
namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
		}

		/// <summary>
		/// The delegate is never called, since no attribution ever arrives.
		/// </summary>
		public void setAttributionChangedDelegate(System.Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
		{
		}
	}
}
