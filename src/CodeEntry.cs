/*
 * Holds an integer code with its description, serialized under string keys A and B.
 */
using Mineria.GUI;
using Mineria.Utils;
using System;

public sealed class CodeEntry
{
	[StringKey("A")]
	public Int32 Code;
	[StringKey("B")]
	public String Description;

	public CodeEntry()
	{
		return;
	}
}
