// Stand-in for the cloud messaging plugin's manager: no push service, so registration never succeeds.
namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		public static event System.Action<string> registrationSucceededEvent;
	}
}
