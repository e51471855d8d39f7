// Stand-in for the attribution SDK's AdjustAttribution.
namespace com.adjust.sdk
{
	public class AdjustAttribution
	{
		public string adid;
	}
}
