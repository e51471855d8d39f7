/// <summary>
/// The lord profile's name for the popup of actions on another lord.
/// </summary>
public static class LordContextDialog
{
	public static LordActionDialog3 CreateDialog4(UnityEngine.Rect bounds, SH.Model.LordInfo lord)
	{
		return LordActionDialog3.ShowLordActions(bounds, lord);
	}
}
