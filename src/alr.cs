/// <summary>
/// The chat list's name for the review popup of a battle report message.
/// </summary>
public static class alr
{
	public static ReportDialog3 ifp(UnityEngine.Rect position, ChatMessage message)
	{
		return ReportDialog3.Create(position, message);
	}
}
