/// <summary>
/// Updates what the world view shows after the player's state changes.
/// </summary>
public static class UI
{
	/// <summary>
	/// Asks again for the cells and armies of the subscribed continents.
	/// </summary>
	public static void WorldViewUpdate()
	{
		ContinentManager.Instance.Refresh();
	}
}
