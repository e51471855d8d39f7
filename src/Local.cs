using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Strings of the string table that the code reads by name. Their ids are not in the sources, so
/// each read throws, as any read of a hidden string without its table does.
/// </summary>
public static class Local
{
	public static string ApiHeroSkill { get { return _Hidden(); } }
	public static string ApiJusurSchmit { get { return _Hidden(); } }
	public static string ApiShopRefresh { get { return _Hidden(); } }
	public static string Body { get { return _Hidden(); } }
	public static string Button { get { return _Hidden(); } }
	public static string ButtonText { get { return _Hidden(); } }
	public static string Cooldown { get { return _Hidden(); } }
	public static string Description { get { return _Hidden(); } }
	public static string GridPositionFormat { get { return _Hidden(); } }
	public static string GuildPage { get { return _Hidden(); } }
	public static string GuildTopDialog { get { return _Hidden(); } }
	public static string Image { get { return _Hidden(); } }
	public static string ItemList { get { return _Hidden(); } }
	public static string ItemName { get { return _Hidden(); } }
	public static string ItemPrice { get { return _Hidden(); } }
	public static string Label { get { return _Hidden(); } }
	public static string Level { get { return _Hidden(); } }
	public static string Lock { get { return _Hidden(); } }
	public static string Panel { get { return _Hidden(); } }
	public static string Quantity { get { return _Hidden(); } }
	public static string RemainingTime { get { return _Hidden(); } }
	public static string ShopItem { get { return _Hidden(); } }
	public static string Timer { get { return _Hidden(); } }
	public static string TimerPanel { get { return _Hidden(); } }
	public static string TitleText { get { return _Hidden(); } }
	public static string TwoRowItemList { get { return _Hidden(); } }

	private static string _Hidden([CallerMemberName] string name = null)
	{
		throw new InvalidOperationException("Local." + name + ": string id unknown");
	}
}
