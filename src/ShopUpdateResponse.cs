/*
 * A reply that only carries data: a status, paging counts, flags, a MapBookmark array and tags,
 * each under the short key in its StringKey attribute.
 */
using System;
using Mineria;
using Mineria.Network;
using Mineria.Data;
using Mineria.GUI;
using SH;
using SH.GUI;

public sealed class ShopUpdateResponse : BaseResponse
{
	[StringKey("A")]
	public int Status;
	
	[StringKey("B")]
	public int PageCount;
	
	[StringKey("C")]
	public int Total;
	
	[StringKey("D")]
	public int Offset;
	
	[StringKey("E")]
	public int Limit;
	
	[StringKey("F")]
	public int Flags;
	
	[StringKey("H")]
	public MapBookmark[] Ranks;
	
	[StringKey("I")]
	public string[] Tags;
}
