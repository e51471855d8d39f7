/*
 * Request object whose four fields map to the keys A to D. ImageId reads and writes Kind, and
 * GetCode and SetCode read and write Code directly.
 */
using System;
using SH;
using Mineria;
using Mineria.Network;
using Mineria.Data;

public sealed class CodeRedeemRequest : BaseRequest
{
	[StringKey("A")]
	public int Kind;
	[StringKey("B")]
	public string Code;
	[StringKey("C")]
	public int Index;
	[StringKey("D")]
	public string Token;

	/// <summary>
	/// Another name of Kind.
	/// </summary>
	[Singleton]
	public int ImageId { get { return Kind; } set { Kind = value; } }

	public string GetCode()
	{
		return Code;
	}

	public void SetCode(string code)
	{
		Code = code;
	}
}
