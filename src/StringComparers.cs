/*
 * Each static method passes its two strings unchanged to one of five AndroidBridge calls and
 * returns that integer as its result. None of the comparison happens in C#.
 */
using UnityEngine;

public sealed class StringComparers
{
	public static int CompareNames(string first, string second)
	{
		return AndroidBridge.CallFirst(first, second);
	}

	public static int CompareIds(string first, string second)
	{
		return AndroidBridge.CallSecond(first, second);
	}

	public static int CompareTitles(string first, string second)
	{
		return AndroidBridge.CallThird(first, second);
	}

	public static int CompareRegions(string first, string second)
	{
		return AndroidBridge.CallFourth(first, second);
	}

	public static int CompareStatus(string first, string second)
	{
		return AndroidBridge.CallFifth(first, second);
	}
}
