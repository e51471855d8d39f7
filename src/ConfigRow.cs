/*
 * Plain data row whose five public fields are bound to the single-letter keys in their StringKey
 * attributes, with grid holding a jagged array of int rows; the empty constructor leaves every
 * field at its default.
 */
using SH.Model;
using UnityEngine;

//=======================================================================================
public sealed class ConfigRow
{
	//===================================================================================
	[StringKey("A")]
	public string key;
	[StringKey("B")]
	public string label;
	[StringKey("C")]
	public int rank;
	[StringKey("D")]
	public string tag;
	[StringKey("E")]
	public int[][] grid;
	//===================================================================================
	public ConfigRow()
	{
	}
	//===================================================================================
}
//=======================================================================================
