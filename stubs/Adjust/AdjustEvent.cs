// Stand-in for the attribution SDK's AdjustEvent: an event that is never sent.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
		}

		public void setRevenue(double amount, string currency)
		{
		}
	}
}
