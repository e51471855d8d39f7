using Mineria.GUI;
using Mineria.Utils;
using System;

/// <summary>
/// Serialized pair of a numeric code and its description.
/// </summary>
public sealed class CodeEntry
{
	[StringKey("A")]
	public Int32 Code;
	[StringKey("B")]
	public String Description;

	/// <summary>
	/// Other names of Code (a day limit) and Description (a text key).
	/// </summary>
	[Singleton]
	public Int32 etf { get { return Code; } }

	[Singleton]
	public String etg { get { return Description; } }

	public CodeEntry()
	{
		return;
	}
}
