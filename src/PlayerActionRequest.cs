/*
 * Request payload whose fields are serialized under single-letter keys A to P; no field uses key
 * E. Several accessor pairs share one backing field. Page is read and written through three pairs,
 * Count through four, and Name and Key through two each, so a value set through any alias is seen
 * through all the others.
 */
using System;
using Mineria.Network;

public class PlayerActionRequest : BaseRequest
{
	[StringKey("A")]
	public string Session;

	[StringKey("B")]
	public string Name;

	[StringKey("C")]
	public string Key;

	[StringKey("D")]
	public string Token;

	[StringKey("F")]
	public string Title;

	[StringKey("G")]
	public string Locale;

	[StringKey("H")]
	public string Region;

	[StringKey("I")]
	public string Platform;

	[StringKey("J")]
	public int Page;

	[StringKey("K")]
	public int Count;

	/// <summary>
	/// A DateTime that is never set is sent as DateTime.MinValue.
	/// </summary>
	[StringKey("L")]
	public DateTime Timestamp;

	[StringKey("M")]
	public DeviceInfo Filter;

	[StringKey("N")]
	public string Sort;

	[StringKey("O")]
	public string Direction;

	[StringKey("P")]
	public string[] Ids;

	public int GetPage() { return Page; }

	public void SetPage(int value) { Page = value; }

	public int GetCount() { return Count; }

	public void SetCount(int value) { Count = value; }

	public string GetName() { return Name; }

	public void SetName(string value) { Name = value; }

	/// <summary>
	/// Same field as GetPage and GetPageAlt.
	/// </summary>
	public int GetPageIndex() { return Page; }

	public void SetPageIndex(int value) { Page = value; }

	public string GetKey() { return Key; }

	public void SetKey(string value) { Key = value; }

	/// <summary>
	/// Same field as GetKey.
	/// </summary>
	public string GetKeyAlias() { return Key; }

	public void SetKeyAlias(string value) { Key = value; }

	/// <summary>
	/// Same field as GetCount, GetCountAlt and GetCountLast.
	/// </summary>
	public int GetCountIndex() { return Count; }

	public void SetCountIndex(int value) { Count = value; }

	public int GetCountAlt() { return Count; }

	public void SetCountAlt(int value) { Count = value; }

	public int GetPageAlt() { return Page; }

	public void SetPageAlt(int value) { Page = value; }

	public int GetCountLast() { return Count; }

	public void SetCountLast(int value) { Count = value; }

	/// <summary>
	/// Same field as GetName.
	/// </summary>
	public string GetNameAlias() { return Name; }

	public void SetNameAlias(string value) { Name = value; }

	public string GetTitle() { return Title; }

	public void SetTitle(string value) { Title = value; }
}
